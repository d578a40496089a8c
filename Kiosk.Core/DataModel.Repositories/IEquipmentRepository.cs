/*
 * Declares the storage operations the kiosk uses for its local data, grouped into settings and
 * languages, catalogue content, recorded activity and fingerprints. Activity follows an add,
 * read-unposted, mark-posted cycle. In EquipmentRepositorySqlite the Mark calls match items by Id,
 * so they take the items returned by the matching Get call.
 */
using System;
using System.Collections.Generic;

namespace DataModel.Repositories
{
    public interface IEquipmentRepository
    {
        Dictionary<string, string> GetSettings();
        void UpsertSetting(string name, string value);

        List<Language> GetAllLanguages();
        void AddLanguages(List<Language> languages);

        List<Product> GetProducts();
        Product GetProduct(string code);
        void UpsertProducts(List<Product> products);
        /// <summary>
        /// Replace makes the stored set equal to the given list; Upsert only adds or overwrites.
        /// </summary>
        void ReplaceProducts(List<Product> products);
        void SetTempLock(string area, bool tempLock);

        List<Promotion> GetPromotions();
        void ReplacePromotions(List<Promotion> promotions);

        List<ProductImage> GetProductImages(string productCode);
        void UpsertProductImage(ProductImage image);

        List<Advertisement> GetAdvertisements();
        void UpsertAdvertisement(Advertisement advertisement);
        void ReplaceAdvertisements(List<Advertisement> advertisements);
        DataFile GetDataFile(string id);
        void UpsertDataFile(DataFile dataFile);

        void AddSale(Sale sale);
        List<Sale> GetUnpostedSales();
        void MarkSalesPosted(List<Sale> sales);
        /// <summary>
        /// Returns a sentinel date rather than null when nothing has been posted yet.
        /// </summary>
        DateTime GetLastSalePostedDate();

        void AddReload(Reload reload);
        List<Reload> GetUnpostedReloads();
        void MarkReloadsPosted(List<Reload> reloads);

        void UpsertOfflineSale(Transaction transaction);
        List<Transaction> GetOfflineSales();
        void DeleteOfflineSale(Transaction transaction);

        void UpsertBills(List<Bill> bills);
        List<Bill> GetUncollectedBills();
        void AddCollection(DateTime collectionDate, List<Bill> bills);
        DateTime GetLastCollection();

        void AddMessage(MessageTypes type, string recipient, string subject, string body = "", Sale sale = null, string dataFileGuid = "");
        List<Message> GetUnpostedMessages();
        void MarkMessagesPosted(List<Message> messages);

        void AddEvent(string eventType, string description);
        List<KioskEvent> GetUnpostedEvents();
        void MarkEventsPosted(List<KioskEvent> events);

        void UpsertAccountFingerprint(AccountFingerprint fingerprint);
        List<AccountFingerprint> GetAccountFingerprints();
        void DeleteAccountFingerprint(string accountId);

        /// <summary>
        /// Empties only the synchronised content; settings, languages and recorded activity remain.
        /// </summary>
        void ClearContent();
    }
}
