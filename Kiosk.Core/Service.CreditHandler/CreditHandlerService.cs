/*
 * Runs each transaction's request on a worker thread: SubmitTransaction hands the client's Execute
 * to RunAsync, Execute calls the processor and then Settle, and Settle books the answer before
 * RunAsync writes the final Status. Settle, CanRunOffline, PurchaseOffline, ReloadOffline and
 * SaveSalesToDB all lock on the TransactionData instance, so the SaleSaved, ReloadSaved and
 * OfflineSale markers are checked and set by one thread at a time. The offline paths read
 * offlineBalances, which RememberBalance fills from successful answers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataModel;
using DataModel.Repositories;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler.Helpers;
using Service.Device;

namespace Service.CreditHandler
{
    // Sends payments and stored-value requests to the client (processor), answers asynchronously through TransactionData.Status,
    // and keeps what the kiosk needs locally: sales, reloads, offline card sales and the last known stored-value balances.
    public class CreditHandlerService : ICreditHandlerService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IDeviceService deviceService;
        private readonly IConfigurationService configurationService;
        private readonly IEquipmentRepository repository;
        /// <summary>
        /// Keys are compared case-insensitively. One Balance object is stored under the card
        /// number, the barcode and the account id, so an offline debit made through one key shows
        /// under the others. The dictionary is private and starts empty, so a balance exists only
        /// after a successful answer in this instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, Balance> offlineBalances = new ConcurrentDictionary<string, Balance>(StringComparer.OrdinalIgnoreCase);

        public event EventHandler ServiceStarted;

        /// <summary>
        /// Must be set through SetCreditHandlerClient before SubmitTransaction. If it is null,
        /// Client.Execute throws inside the task, and RunAsync turns that into Canceled or Failed.
        /// </summary>
        public CreditHandlerClient Client { get; private set; }

        internal IEquipmentRepository Repository
        {
            get { return repository; }
        }

        public CreditHandlerService(IDeviceService deviceService, IConfigurationService configurationService, IEquipmentRepository repository)
        {
            this.deviceService = deviceService;
            this.configurationService = configurationService;
            this.repository = repository;
        }

        public void SetCreditHandlerClient(CreditHandlerClient client)
        {
            Client = client;
        }

        public void Start()
        {
            logger.Info($"CreditHandlerService Start - client {Client?.GetType().Name}, {GetPendingTransactionsCount()} pending offline sales");
            ServiceStarted?.Invoke(this, EventArgs.Empty);
        }

        public void SubmitTransaction(TransactionData transaction)
        {
            logger.Info($"CreditHandlerService SubmitTransaction - {transaction.Id} {transaction.TransactionType} {transaction.TransactionMethod}");
            // Set before the task starts, so a later ReloadOffline does not submit the same reload
            // a second time.
            transaction.Submitted = true;
            RunAsync(transaction, () => Client.Execute(transaction));
        }

        // Answers on a worker thread after the response delay: the screens subscribe to the result only after the request has started.
        internal void RunAsync(TransactionData transaction, Func<CreditHandlerTransactionStatus> request)
        {
            // Read on the caller's thread for each request; the default is 800 ms, and zero or a
            // negative value skips the sleep.
            int delay = configurationService.GetValue(SettingNames.CREDITHANDLER_RESPONSEDELAYMILLISECONDS, 800);
            Task.Run(() =>
            {
                if (delay > 0)
                {
                    Thread.Sleep(delay);
                }
                CreditHandlerTransactionStatus status;
                try
                {
                    status = request();
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"CreditHandlerService - transaction {transaction.Id} failed");
                    transaction.TransactionResult = ex.Message;
                    // Execute already catches exceptions from Process, so this handles failures in
                    // Settle or a missing client. Charges and releases become Canceled, and every
                    // other type becomes Failed.
                    status = transaction.TransactionType == TransactionType.Charge || transaction.TransactionType == TransactionType.Release
                        ? CreditHandlerTransactionStatus.Canceled
                        : CreditHandlerTransactionStatus.Failed;
                }
                // Status is written last, after Settle has booked the sale, reload or offline
                // record, so anyone watching Status sees the booking already done.
                transaction.Status = status;
            });
        }

        // Books the processor's answer before it is reported; returns the status to report.
        internal CreditHandlerTransactionStatus Settle(TransactionData transaction, CreditHandlerTransactionStatus status)
        {
            // Holding the lock keeps the worker's booking in order with CanRunOffline,
            // PurchaseOffline or ReloadOffline running on another thread for the same transaction.
            lock (transaction)
            {
                logger.Info($"CreditHandlerService - {transaction.Id} {transaction.TransactionType}: {status} {transaction.TransactionResult}");
                switch (transaction.TransactionType)
                {
                    case TransactionType.Charge:
                        if (status == CreditHandlerTransactionStatus.Approved)
                        {
                            // SaveSale does nothing if the sale was already stored, for example by
                            // StoreOfflineSale on an earlier attempt. A retried offline sale that
                            // is now approved has its pending record deleted.
                            SaveSale(transaction);
                            RememberBalance(transaction);
                            if (transaction.OfflineSale != null)
                            {
                                repository.DeleteOfflineSale(transaction.OfflineSale);
                                transaction.OfflineSale = null;
                            }
                        }
                        else if (status == CreditHandlerTransactionStatus.Offline)
                        {
                            // A stored-value charge cannot be kept for later and becomes Canceled.
                            // A card charge stays Offline only if StoreOfflineSale keeps it.
                            if (transaction.IsStoredValue() || !StoreOfflineSale(transaction))
                            {
                                status = CreditHandlerTransactionStatus.Canceled;
                            }
                        }
                        else if (transaction.OfflineSale != null)
                        {
                            // A retry that the processor declined or canceled keeps its pending
                            // record, with one more attempt and the latest result text.
                            transaction.OfflineSale.NumberOfAttempts++;
                            transaction.OfflineSale.TransactionResult = transaction.TransactionResult;
                            repository.UpsertOfflineSale(transaction.OfflineSale);
                        }
                        break;

                    case TransactionType.Release:
                        // A release that could not reach the processor is reported as Canceled.
                        if (status == CreditHandlerTransactionStatus.Offline)
                        {
                            status = CreditHandlerTransactionStatus.Canceled;
                        }
                        break;

                    default:
                        if (status == CreditHandlerTransactionStatus.Success)
                        {
                            // Only reloads without a promo code are recorded as reloads, but every
                            // successful stored-value answer refreshes the remembered balance.
                            if (transaction.TransactionType == TransactionType.StoredValueReload && string.IsNullOrEmpty(transaction.PromoCode))
                            {
                                SaveReload(transaction);
                            }
                            RememberBalance(transaction);
                        }
                        else if (status == CreditHandlerTransactionStatus.Offline)
                        {
                            // Stored-value requests have no offline path here, so Offline is
                            // reported as Failed.
                            status = CreditHandlerTransactionStatus.Failed;
                        }
                        break;
                }
                return status;
            }
        }

        // Classifies a swipe: a stored-value prefix or an account the processor knows is StoredValue, any other card Credit.
        public void GetCardDataType(CardData cardData)
        {
            string pan = CardNumbers.GetPan(cardData);
            // An empty card number gives Unknown. Otherwise a stored-value match gives
            // StoredValue, and anything else gives Credit.
            cardData.CardType = string.IsNullOrEmpty(pan) ? CardType.Unknown : IsStoredValueNumber(pan) ? CardType.StoredValue : CardType.Credit;
        }

        public bool IsBarcodePayment(string barcode)
        {
            // The product check runs first, so a product barcode that begins with a stored-value
            // prefix is still treated as a product. Only the stored-value check sees the trimmed
            // barcode.
            return !string.IsNullOrWhiteSpace(barcode) && !IsProductBarcode(barcode) && IsStoredValueNumber(barcode.Trim());
        }

        private bool IsStoredValueNumber(string number)
        {
            // Read again on each call. A setting of "60, 61,," gives the prefixes "60" and "61",
            // and an empty setting gives none.
            var prefixes = (configurationService.GetValue(SettingNames.CREDITHANDLER_STOREDVALUEPREFIXES) ?? "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim())
                .Where(p => p.Length > 0);
            // Example: with prefixes "60" and "61", the number "6012" is stored value. Otherwise
            // the client decides, and a null client counts as no.
            return prefixes.Any(p => number.StartsWith(p, StringComparison.OrdinalIgnoreCase)) || (Client?.IsAccountIdentity(number) ?? false);
        }

        private bool IsProductBarcode(string barcode)
        {
            // Loads every product on each call, and the barcode must equal one list entry exactly
            // after spaces are removed.
            return repository.GetProducts().Any(p => (p.Barcodes ?? "").Replace(" ", string.Empty).Split(',').Contains(barcode));
        }

        public bool HasNFC()
        {
            return configurationService.GetValue(SettingNames.CREDITHANDLER_NFCENABLED, false);
        }

        public bool HasFingerprint()
        {
            return configurationService.GetValue(SettingNames.CREDITHANDLER_FINGERPRINTENABLED, false);
        }

        public bool HasPromotionCodes()
        {
            // Promotion codes count as available when the setting holds any non-blank text.
            return !string.IsNullOrWhiteSpace(configurationService.GetValue(SettingNames.CREDITHANDLER_PROMOTIONCODES));
        }

        public string GetStoredValueName()
        {
            return configurationService.GetValue(SettingNames.CREDITHANDLER_STOREDVALUENAME, "Stored Value");
        }

        // Asked when the processor did not answer in time: a card sale is kept to be charged later, a stored-value sale is
        // checked against the last known balance (InsufficientFunds when it does not cover it), a cash reload is kept.
        public bool CanRunOffline(TransactionData transaction)
        {
            // With offline mode disabled, no transaction type can run offline.
            if (!configurationService.GetValue(SettingNames.CREDITHANDLER_OFFLINEENABLED, false))
            {
                return false;
            }

            switch (transaction.TransactionType)
            {
                case TransactionType.Charge:
                    if (transaction.IsStoredValue())
                    {
                        Balance balance = GetOfflineBalance(transaction.GetStoredValueCardNumber());
                        if (balance == null)
                        {
                            return false;
                        }
                        // Nothing is debited here; PurchaseOffline does the debit. Example: a
                        // total of 12.50 against a remembered 10.00 returns true with
                        // InsufficientFunds set.
                        transaction.InsufficientFunds = transaction.GetGrandTotal() > balance.Amount;
                        return true;
                    }
                    lock (transaction)
                    {
                        // A card sale already kept returns true without a new attempt being
                        // counted; otherwise StoreOfflineSale decides and counts the first
                        // attempt.
                        return transaction.OfflineSale != null || StoreOfflineSale(transaction);
                    }

                case TransactionType.StoredValueReload:
                    // Only cash reloads without a promo code can run offline; reloads by any other
                    // method return false.
                    return transaction.TransactionMethod == TransactionMethod.Cash && string.IsNullOrEmpty(transaction.PromoCode);

                default:
                    return false;
            }
        }

        // A stored-value sale booked against the last known balance while the processor cannot be reached.
        public bool PurchaseOffline(TransactionData transaction)
        {
            string number = transaction.GetStoredValueCardNumber();
            Balance balance = GetOfflineBalance(number);
            if (balance == null)
            {
                return false;
            }

            lock (transaction)
            {
                decimal total = transaction.GetGrandTotal();
                // The check is repeated under the lock because the balance may have changed since
                // CanRunOffline ran.
                if (total > balance.Amount)
                {
                    transaction.InsufficientFunds = true;
                    return false;
                }
                // Example: 20.00 remembered, minus a 7.25 total, leaves 12.75 under every key that
                // shares this Balance object.
                balance.Amount -= total;
                transaction.Offline = true;
                transaction.StoredValueInfo = balance.ToAccountInfo();
                // An id that is already set is kept; otherwise the sale gets an OFFLINE- id made
                // from the transaction's own id.
                transaction.TransactionId = transaction.TransactionId ?? OfflineId(transaction);
                SaveSale(transaction);
                repository.AddEvent("OfflineStoredValuePurchase", $"Account {balance.AccountId} card {number} amount {total:0.00} transaction {transaction.Id}");
                return true;
            }
        }

        // A reload whose answer did not come: it is submitted if it was not yet, and the offline balance counts it.
        public bool ReloadOffline(TransactionData transaction)
        {
            if (!transaction.Submitted)
            {
                SubmitTransaction(transaction);
            }
            lock (transaction)
            {
                Balance balance = GetOfflineBalance(transaction.GetStoredValueCardNumber());
                // A reload already saved by Settle is not added again. Each call that passes this
                // check adds the reload amount once more.
                if (balance != null && !transaction.ReloadSaved)
                {
                    balance.Amount += transaction.ReloadAmount;
                }
                // The result only tells whether a balance was known; the submitted request keeps
                // running.
                return balance != null;
            }
        }

        public Balance GetOfflineBalance(string storedValueCardNumber)
        {
            // Turning offline mode off hides remembered balances without clearing them.
            if (string.IsNullOrEmpty(storedValueCardNumber) || !configurationService.GetValue(SettingNames.CREDITHANDLER_OFFLINEENABLED, false))
            {
                return null;
            }
            offlineBalances.TryGetValue(storedValueCardNumber, out Balance balance);
            return balance;
        }

        // The outcome of a transaction goes to the event log.
        public void SaveToDB(TransactionData transaction)
        {
            // Trim drops the trailing space left when TransactionResult is null or empty.
            repository.AddEvent("Transaction", $"{transaction.TransactionType} {transaction.TransactionMethod} {transaction.Status} amount {transaction.GetGrandTotal():0.00} "
                + $"id {transaction.TransactionId} offline {transaction.Offline} {transaction.TransactionResult}".Trim());
        }

        public void SaveSalesToDB(TransactionData transaction)
        {
            lock (transaction)
            {
                SaveSale(transaction);
            }
        }

        public int GetPendingTransactionsCount()
        {
            return repository.GetOfflineSales().Count;
        }

        private void SaveSale(TransactionData transaction)
        {
            // Settle, PurchaseOffline, StoreOfflineSale and SaveSalesToDB can all reach this for
            // one transaction, and SaleSaved makes sure the sale is stored only once. A
            // transaction without a Sale stores nothing.
            if (transaction.SaleSaved || transaction.Sale == null)
            {
                return;
            }
            // The sale keeps a TransactionId of its own if it has one. GrandTotal is always
            // replaced with the transaction's total.
            transaction.Sale.TransactionId = transaction.Sale.TransactionId ?? transaction.TransactionId;
            transaction.Sale.GrandTotal = transaction.GetGrandTotal();
            repository.AddSale(transaction.Sale);
            transaction.SaleSaved = true;
        }

        private void SaveReload(TransactionData transaction)
        {
            if (transaction.ReloadSaved)
            {
                return;
            }
            repository.AddReload(new Reload
            {
                TransactionId = transaction.TransactionId,
                TransactionDate = DateTime.Now,
                Amount = transaction.ReloadAmount,
                TransactionMethod = transaction.TransactionMethod,
                AccountId = transaction.StoredValueInfo?.AccountId
            });
            // The receipt sale below is created only when the transaction has no Sale, and it is
            // not stored here. Cash gives Cash, while every other method gives CreditCard.
            // Example: a 20.00 reload gives one RELOAD item with quantity 1, price 20.00 and a
            // grand total of 20.00.
            transaction.ReloadSaved = true;

            // The receipt of a reload lists it as a sale
            transaction.Sale = transaction.Sale ?? new Sale
            {
                TransactionId = transaction.TransactionId,
                TransactionDate = DateTime.Now,
                PaymentTypeId = transaction.TransactionMethod == TransactionMethod.Cash ? PaymentTypes.Cash : PaymentTypes.CreditCard,
                GrandTotal = transaction.ReloadAmount,
                SaleItems = new List<SaleItem>
                {
                    new SaleItem { ProductCode = "RELOAD", ProductName = GetStoredValueName() + " reload", Quantity = 1, Price = transaction.ReloadAmount }
                }
            };
        }

        // A card sale that could not be sent is kept to be charged later (card swipe required, within the offline limit).
        private bool StoreOfflineSale(TransactionData transaction)
        {
            if (transaction.OfflineSale == null)
            {
                // A limit of 0 or less means no cap. Example: with a limit of 50.00, a total of
                // 62.40 is refused.
                decimal limit = configurationService.GetValue(SettingNames.CREDITHANDLER_OFFLINEMAXAMOUNT, 0.00M);
                // Refused when offline mode is off, when there is no sale, or when the first swipe
                // has no Track2 data.
                if (!configurationService.GetValue(SettingNames.CREDITHANDLER_OFFLINEENABLED, false)
                    || transaction.Sale == null
                    || string.IsNullOrEmpty(transaction.CardSwipes.FirstOrDefault()?.Track2)
                    || (limit > 0 && transaction.GetGrandTotal() > limit))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(transaction.TransactionId2))
                {
                    // TransactionId2 is created once and reused on later attempts. TransactionId
                    // falls back to it only when TransactionId is null.
                    transaction.TransactionId2 = OfflineId(transaction);
                }
                transaction.TransactionId = transaction.TransactionId ?? transaction.TransactionId2;
                // The sale is stored before the pending record is built, so both carry the same
                // id.
                SaveSale(transaction);
                transaction.OfflineSale = transaction.ToOfflineSale();
            }
            // Counts every store, including the first: a new record saved here has
            // NumberOfAttempts raised by one from its starting value.
            transaction.OfflineSale.NumberOfAttempts++;
            transaction.OfflineSale.TransactionResult = transaction.TransactionResult;
            repository.UpsertOfflineSale(transaction.OfflineSale);
            transaction.Offline = true;
            return true;
        }

        // The id of a sale made offline, from the transaction's own id.
        private static string OfflineId(TransactionData transaction)
        {
            // For a Guid id, "N" gives 32 hex digits without dashes, so Guid
            // 0f8fad5b-d9cb-469f-a165-70867728950e gives "OFFLINE-0F8FAD5BD9CB".
            return "OFFLINE-" + transaction.Id.ToString("N").Substring(0, 12).ToUpperInvariant();
        }

        private void RememberBalance(TransactionData transaction)
        {
            AccountInfo info = transaction.StoredValueInfo;
            // An answer without an account id does not change any remembered balance.
            if (info == null || string.IsNullOrEmpty(info.AccountId))
            {
                return;
            }
            var balance = new Balance
            {
                CardNumber = transaction.GetStoredValueCardNumber(),
                AccountId = info.AccountId,
                FirstName = info.FirstName,
                Amount = info.Balance,
                Updated = DateTime.Now
            };
            // Empty and repeated keys are skipped. Example: card "6012", barcode "6012" and
            // account "A1" store one Balance under "6012" and "A1", replacing any earlier entries
            // for those keys.
            foreach (string key in new[] { balance.CardNumber, info.Barcode, info.AccountId }.Where(k => !string.IsNullOrEmpty(k)).Distinct())
            {
                offlineBalances[key] = balance;
            }
        }
    }
}
