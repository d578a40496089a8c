/*
 * Contract of the card and stored-value payment service: submitting transactions, feature queries,
 * offline purchase and reload, and saving to the database.
 */
using System;
using Service.Device;

namespace Service.CreditHandler
{
    public interface ICreditHandlerService
    {
        event EventHandler ServiceStarted;

        CreditHandlerClient Client { get; }

        void Start();
        /// <summary>
        /// Returns nothing; the outcome is read back from the transaction, whose Status setter
        /// raises PropertyChanged.
        /// </summary>
        void SubmitTransaction(TransactionData transaction);
        void GetCardDataType(CardData cardData);
        bool IsBarcodePayment(string barcode);
        bool HasNFC();
        bool HasFingerprint();
        bool HasPromotionCodes();
        string GetStoredValueName();
        bool CanRunOffline(TransactionData transaction);
        bool PurchaseOffline(TransactionData transaction);
        bool ReloadOffline(TransactionData transaction);
        Balance GetOfflineBalance(string storedValueCardNumber);
        void SaveToDB(TransactionData transaction);
        void SaveSalesToDB(TransactionData transaction);
        int GetPendingTransactionsCount();
    }
}
