/*
 * Tests CreditHandlerService wired to the Demo credit handler client over a fresh SQLite equipment
 * database, covering card charges, stored value accounts, cash and promo reloads, offline sales
 * and tiered pricing. Each test gets its own database file and ConfigurationService, and the
 * constructor saves the Demo settings before the service and client are built. Requests answer on
 * a worker, so Run subscribes to PropertyChanged and blocks until Status is set. The other helpers
 * (Checkout, Register, Balance, CashReload) build transactions as the kiosk's activities do.
 * Results are then read back from the transaction, from a balance lookup and from the repository's
 * unposted and offline rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using DataModel;
using DataModel.Repositories;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.CreditHandler.Helpers;
using Service.Device;
using Xunit;

namespace Kiosk.Tests
{
    public class CreditHandlerServiceTests : IDisposable
    {
        /// <summary>
        /// A track 2 string with the account number before '=' and 3012 in the date field after it.
        /// The declined tracks further down change only the account number's last digit, change
        /// that field to 2001, or are malformed.
        /// </summary>
        private const string GoodTrack = ";4111111111111111=3012101000000000?";

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test has its own GUID-named
        /// database and no test sees another's sales, reloads or accounts.
        /// </summary>
        private readonly string dbFile = Path.Combine(Path.GetTempPath(), $"credithandler-{Guid.NewGuid()}.sqlite");
        private readonly EquipmentRepositorySqlite repository;
        private readonly ConfigurationService config;
        private readonly CreditHandlerService service;

        /// <summary>
        /// Every setting is saved before the service is created. A response delay of 0 keeps Run's
        /// waits short. Prefix SV makes "SV1001" a barcode payment while "12345" is not.
        /// WELCOME5=5.00 is the code that Redeem uses. Offline enabled lets the offline test keep
        /// its sale.
        /// </summary>
        public CreditHandlerServiceTests()
        {
            repository = new EquipmentRepositorySqlite($"Data Source={dbFile}");
            config = new ConfigurationService("TEST", repository);
            config.SaveToDB(SettingNames.CREDITHANDLER_CLIENT, "Demo");
            config.SaveToDB(SettingNames.CREDITHANDLER_RESPONSEDELAYMILLISECONDS, "0");
            config.SaveToDB(SettingNames.CREDITHANDLER_STOREDVALUEPREFIXES, "SV");
            config.SaveToDB(SettingNames.CREDITHANDLER_PROMOTIONCODES, "WELCOME5=5.00");
            config.SaveToDB(SettingNames.CREDITHANDLER_OFFLINEENABLED, "true");

            // As IocContainer creates it
            var deviceService = new DeviceService();
            service = new CreditHandlerService(deviceService, config, repository);
            // The client is built from the factory with the finished service and then handed back
            // to that service, so the service must exist first.
            service.SetCreditHandlerClient(CreditHandlerClient.Factory(deviceService, service, config));
        }

        public void Dispose()
        {
            // A failure to delete the file is ignored, so cleanup never fails a test.
            try { File.Delete(dbFile); } catch (IOException) { }
        }

        /// <summary>
        /// Fails the test unless the configured client is Demo; the account tests call Demo's own
        /// methods through it.
        /// </summary>
        private Demo Demo => Assert.IsType<Demo>(service.Client);

        // Starts a request and waits for the Status its worker sets.
        private static CreditHandlerTransactionStatus Run(TransactionData transaction, Action<TransactionData> request)
        {
            // The handler is attached before the request starts, so a Status set at once is not
            // missed; it fires on the first Status change, whatever the value. After 20 seconds
            // without one the test fails with "no answer".
            using (var done = new ManualResetEventSlim())
            {
                transaction.PropertyChanged += (s, e) => { if (e.PropertyName == "Status") done.Set(); };
                request(transaction);
                Assert.True(done.Wait(20000), "no answer");
                return transaction.Status;
            }
        }

        private CreditHandlerTransactionStatus Submit(TransactionData transaction)
        {
            return Run(transaction, service.SubmitTransaction);
        }

        // A checkout as CheckoutActivity builds it: the sale of the cart, tiered pricing, then the charge.
        private TransactionData Checkout(decimal price, CardData card = null, string barcode = null, AccountInfo login = null)
        {
            var transaction = new TransactionData { TransactionType = TransactionType.Charge, Barcode = barcode, StoredValueInfo = login };
            if (card != null)
            {
                // GetCardDataType sets the swipe's CardType, which the first test expects to be
                // Credit.
                service.GetCardDataType(card);
                transaction.CardSwipes.Add(card);
                transaction.TransactionMethod = TransactionMethod.CREDIT_MSR;
            }
            // Two items at price / 2 make the items total the price: 4.00 gives 2 × 2.00. The
            // payment type is StoredValueCard when the transaction yields a stored value card
            // number (from a barcode or a login) and CreditCard otherwise.
            transaction.Sale = new Sale
            {
                TransactionDate = DateTime.Now,
                SaleItems = new List<SaleItem> { new SaleItem { ProductCode = "P1", ProductName = "Soda", Quantity = 2, Price = price / 2 } },
                PaymentTypeId = string.IsNullOrEmpty(transaction.GetStoredValueCardNumber()) ? PaymentTypes.CreditCard : PaymentTypes.StoredValueCard
            };
            // Runs after Sale is set, so the fee or discount is applied to this sale (see the last
            // test).
            transaction.ApplyTieredPricing(config);
            return transaction;
        }

        private TransactionData Register(string barcode, string email, string phone)
        {
            // The barcode doubles as AccountId, and every account gets PIN 123456, which the login
            // test relies on.
            var transaction = new TransactionData
            {
                Barcode = barcode,
                StoredValueInfo = new AccountInfo
                {
                    FirstName = "Ann", LastName = "Lee", Email = email, PhoneNumber = phone, PinNumber = "123456", AccountId = barcode,
                    StoredValueTransactionType = StoredValueTransactionType.NewRegister
                }
            };
            // Goes straight to Demo rather than SubmitTransaction; anything but Success fails the
            // calling test here.
            Assert.Equal(CreditHandlerTransactionStatus.Success, Run(transaction, Demo.StoredValueVECardCreateAccount));
            return transaction;
        }

        private decimal Balance(string barcode)
        {
            // A StoredValue lookup by barcode fills StoredValueInfo, so the returned balance comes
            // from the handler and not from a local copy.
            var lookup = new TransactionData { TransactionType = TransactionType.StoredValue, TransactionMethod = TransactionMethod.Barcode, Barcode = barcode };
            Assert.Equal(CreditHandlerTransactionStatus.Success, Submit(lookup));
            return lookup.StoredValueInfo.Balance;
        }

        private TransactionData CashReload(TransactionData account, decimal amount)
        {
            // As StoredValueCashReloadActivity: each bill raises ReloadAmount and the local balance, then the reload is submitted
            var reload = new TransactionData { TransactionType = TransactionType.StoredValueReload, StoredValueInfo = account.StoredValueInfo };
            reload.CopyStoredValue(account);
            reload.TransactionMethod = TransactionMethod.Cash;
            reload.ReloadAmount += amount;
            reload.StoredValueInfo.Balance += amount;
            Assert.Equal(CreditHandlerTransactionStatus.Success, Submit(reload));
            return reload;
        }

        [Fact]
        public void CardCharge_IsApprovedForAValidCard_AndDeclinedByTheCardData()
        {
            // An approval should set both transaction ids and leave exactly one unposted sale,
            // carrying the same id and the 4.00 total.
            var approved = Checkout(4.00M, new CardData { Track2 = GoodTrack, Track2Masked = ";411111******1111=3012?" });
            Assert.Equal(CardType.Credit, approved.CardSwipes[0].CardType);
            Assert.Equal(CreditHandlerTransactionStatus.Approved, Submit(approved));
            Assert.False(string.IsNullOrEmpty(approved.TransactionId));
            Assert.False(string.IsNullOrEmpty(approved.TransactionId2));
            var sale = Assert.Single(repository.GetUnpostedSales());
            Assert.Equal(approved.TransactionId, sale.TransactionId);
            Assert.Equal(4.00M, sale.GrandTotal);

            // Each bad track must end Canceled with a result starting "DECLINED". The repeated
            // Single check after the loop shows that no declined charge is stored as a sale.
            foreach (string track in new[] { ";4111111111111112=3012101?", ";4111111111111111=2001101?", ";41111=X?" })
            {
                var declined = Checkout(4.00M, new CardData { Track2 = track, Track2Masked = track });
                Assert.Equal(CreditHandlerTransactionStatus.Canceled, Submit(declined));
                Assert.StartsWith("DECLINED", declined.TransactionResult);
            }
            Assert.Single(repository.GetUnpostedSales());
        }

        [Fact]
        public void StoredValueAccount_IsRegistered_LogsInByPin_AndPaysWithinItsBalance()
        {
            Assert.False(service.IsBarcodePayment("12345"));
            Assert.True(service.IsBarcodePayment("SV1001"));
            // An unknown SV barcode fails and sets the type to Registration, which is also the
            // type a successful Register leaves behind.
            var unknown = new TransactionData { TransactionType = TransactionType.StoredValue, Barcode = "SV1001" };
            Assert.Equal(CreditHandlerTransactionStatus.Failed, Submit(unknown));
            Assert.Equal(StoredValueTransactionType.Registration, unknown.StoredValueInfo.StoredValueTransactionType);

            var account = Register("SV1001", "ann@example.com", "5551234567");
            Assert.Equal(StoredValueTransactionType.Registration, account.StoredValueInfo.StoredValueTransactionType);
            // Same email as SV1001, differing only in letter case, so the email match is expected
            // to ignore case. The handler refuses it, marks it ExistingAccount and clears the
            // entered PIN.
            var duplicate = new TransactionData
            {
                Barcode = "SV1002",
                StoredValueInfo = new AccountInfo { FirstName = "Ann", LastName = "Lee", Email = "ANN@example.com", PhoneNumber = "5550000000", PinNumber = "654321", AccountId = "SV1002" }
            };
            Assert.Equal(CreditHandlerTransactionStatus.Failed, Run(duplicate, Demo.StoredValueVECardCreateAccount));
            Assert.Equal(StoredValueTransactionType.ExistingAccount, duplicate.StoredValueInfo.StoredValueTransactionType);
            Assert.Null(duplicate.StoredValueInfo.PinNumber);

            TransactionData Login(string entry, string pin) => new TransactionData
            {
                StoredValueInfo = new AccountInfo { SearchEntry = entry, PinNumber = pin, StoredValueTransactionType = StoredValueTransactionType.CheckoutMyAccount }
            };
            // The phone number is entered with parentheses and a dash yet still finds the account
            // stored as 5551234567. Success gives the account's barcode and switches the type to
            // LoginAccountForCheckout.
            var login = Login("(555)123-4567", "123456");
            Assert.Equal(CreditHandlerTransactionStatus.Success, Run(login, Demo.StoredValueSearchAccount));
            Assert.Equal("SV1001", login.StoredValueInfo.Barcode);
            Assert.Equal(StoredValueTransactionType.LoginAccountForCheckout, login.StoredValueInfo.StoredValueTransactionType);
            // A wrong PIN should leave ResultMessage "403" and an unknown email "404"; both calls
            // end Failed.
            Assert.Equal(CreditHandlerTransactionStatus.Failed, Run(Login("ann@example.com", "000000"), Demo.StoredValueSearchAccount));
            Assert.Equal("403", Demo.ResultMessage);
            Assert.Equal(CreditHandlerTransactionStatus.Failed, Run(Login("bob@example.com", "123456"), Demo.StoredValueSearchAccount));
            Assert.Equal("404", Demo.ResultMessage);

            // Checkout with the login, as CheckoutActivity.CheckOutWithLogin: the balance (0) does not cover it
            var tooMuch = Checkout(6.00M, barcode: login.StoredValueInfo.Barcode, login: login.StoredValueInfo);
            Assert.Equal(PaymentTypes.StoredValueCard, tooMuch.Sale.PaymentTypeId);
            // With a balance of 0, a 6.00 charge is Canceled and flagged InsufficientFunds. The
            // later Single check shows it is not stored as a sale.
            Assert.Equal(CreditHandlerTransactionStatus.Canceled, Submit(tooMuch));
            Assert.True(tooMuch.InsufficientFunds);

            CashReload(account, 10.00M);
            var paid = Checkout(6.00M, barcode: "SV1001");
            // After a 10.00 reload, the 6.00 charge leaves 4.00 both on the returned transaction
            // and in a fresh lookup.
            Assert.Equal(CreditHandlerTransactionStatus.Approved, Submit(paid));
            Assert.Equal(4.00M, paid.StoredValueInfo.Balance);
            Assert.Equal(4.00M, Balance("SV1001"));
            Assert.Single(repository.GetUnpostedSales());
        }

        [Fact]
        public void CashReloadAndPromoCode_RaiseTheBalanceOnce()
        {
            var account = Register("SV2001", "cy@example.com", "5559876543");

            // CashReload has already raised the local balance, so 20.00 here is the amount that
            // was also submitted.
            var reload = CashReload(account, 20.00M);
            Assert.Equal(20.00M, reload.StoredValueInfo.Balance);
            // An abandoned reload also goes offline (StoredValueCashReloadActivity.Complete): not credited twice
            service.ReloadOffline(reload);
            // The pause gives ReloadOffline time to finish before the balance and saved rows are
            // checked. The balance must stay 20.00, and there must be exactly one unposted reload
            // row, holding 20.00 for this account.
            Thread.Sleep(200);
            Assert.Equal(20.00M, Balance("SV2001"));
            var saved = Assert.Single(repository.GetUnpostedReloads());
            Assert.Equal(20.00M, saved.Amount);
            Assert.Equal(account.StoredValueInfo.AccountId, saved.AccountId);

            Assert.True(service.HasPromotionCodes());
            TransactionData Redeem(string code)
            {
                // Each redemption is a StoredValueReload that carries only a promo code and the
                // account's stored value data.
                var promo = new TransactionData { TransactionType = TransactionType.StoredValueReload, PromoCode = code };
                promo.CopyStoredValue(account);
                Submit(promo);
                return promo;
            }
            // Lower-case "welcome5" matches WELCOME5 and credits 5.00. A missing Redeemed_Credit
            // attribute parses as 0.00, so the check fails with a mismatch rather than throwing.
            var redeemed = Redeem("welcome5");
            Assert.Equal(CreditHandlerTransactionStatus.Success, redeemed.Status);
            Assert.Equal(5.00M, decimal.Parse(redeemed.StoredValueInfo.Attributes["Redeemed_Credit"] ?? "0.00"));
            // A second use in either letter case fails, and so does an unknown code. The balance
            // is then 20 + 5 = 25, and the promo adds no reload row.
            Assert.Equal(CreditHandlerTransactionStatus.Failed, Redeem("WELCOME5").Status);
            Assert.Equal(CreditHandlerTransactionStatus.Failed, Redeem("NOPE").Status);
            Assert.Equal(25.00M, Balance("SV2001"));
            Assert.Single(repository.GetUnpostedReloads());
        }

        [Fact]
        public void OfflineCardSale_IsStored_Counted_AndRetried()
        {
            // With the Demo offline switch on and offline mode enabled, the charge ends Offline
            // and is counted as pending.
            config.SaveToDB(SettingNames.CREDITHANDLER_DEMO_OFFLINE, "true");
            var sale = Checkout(8.00M, new CardData { Track2 = GoodTrack, Track2Masked = GoodTrack });
            Assert.Equal(CreditHandlerTransactionStatus.Offline, Submit(sale));
            Assert.True(sale.Offline);
            Assert.Equal(1, service.GetPendingTransactionsCount());

            // The pending list reads the stored row as PendingTransactionViewModel does
            var row = Assert.Single(repository.GetOfflineSales());
            var swipes = new XmlDocument();
            swipes.LoadXml(row.CardSwipeData);
            // CardSwipeData is XML of the swipe list; stripping the leading ';' and cutting at '='
            // leaves the account number. SaleData holds the grand total as "8.00".
            Assert.Equal("4111111111111111", swipes.SelectNodes("/ArrayOfCardData/CardData/Track2")[0].InnerText.TrimStart(';').Split('=')[0]);
            var saleData = new XmlDocument();
            saleData.LoadXml(row.SaleData);
            Assert.Equal("8.00", saleData.SelectNodes("/Sale/GrandTotal")[0].InnerText);

            // Still offline: the retry counts an attempt and keeps the row
            var retry = row.LoadFromData();
            // ProcessTransaction is called on the client directly, and Status is read straight
            // after it returns. The first submit counted one attempt; this still-offline retry
            // makes two and keeps the row.
            service.Client.ProcessTransaction(retry);
            Assert.Equal(CreditHandlerTransactionStatus.Offline, retry.Status);
            Assert.Equal(2, Assert.Single(repository.GetOfflineSales()).NumberOfAttempts);

            config.SaveToDB(SettingNames.CREDITHANDLER_DEMO_OFFLINE, "false");
            retry = repository.GetOfflineSales()[0].LoadFromData();
            // With the switch off, the retry is approved. The offline row leaves the pending
            // count, and the sale becomes the one unposted sale.
            service.Client.ProcessTransaction(retry);
            Assert.Equal(CreditHandlerTransactionStatus.Approved, retry.Status);
            Assert.Equal(0, service.GetPendingTransactionsCount());
            Assert.Single(repository.GetUnpostedSales());

            // Without offline mode a sale that cannot be sent is canceled, not kept
            config.SaveToDB(SettingNames.CREDITHANDLER_DEMO_OFFLINE, "true");
            // With offline mode disabled, a sale that cannot be sent is Canceled and nothing is
            // kept as pending.
            config.SaveToDB(SettingNames.CREDITHANDLER_OFFLINEENABLED, "false");
            Assert.Equal(CreditHandlerTransactionStatus.Canceled, Submit(Checkout(8.00M, new CardData { Track2 = GoodTrack, Track2Masked = GoodTrack })));
            Assert.Equal(0, service.GetPendingTransactionsCount());
        }

        [Fact]
        public void TieredPricing_ChargesTheCardFee_OrGivesTheStoredValueDiscount()
        {
            var account = Register("SV3001", "dee@example.com", "5551112222");
            CashReload(account, 50.00M);
            // 3 percent of 10.00 is 0.30, which is the fee or discount checked below.
            config.SaveToDB(SettingNames.CREDITHANDLER_TIEREDPRICINGPERCENT, "3");

            config.SaveToDB(SettingNames.CREDITHANDLER_TIEREDPRICINGTYPE, "Fee");
            Assert.Equal(0.30M, TieredPricing.GetTieredDiscount(10.00M, config));
            var card = Checkout(10.00M, new CardData { Track2 = GoodTrack, Track2Masked = GoodTrack });
            // Under Fee the card pays 10.00 + 0.30 = 10.30, and the stored sale carries that
            // total. The stored value charge is not raised: 50.00 − 10.00 leaves 40.00.
            Assert.Equal(10.30M, card.GetGrandTotal());
            Assert.Equal(0.30M, card.GetSaleTotal().TotalFees);
            Assert.Equal(CreditHandlerTransactionStatus.Approved, Submit(card));
            Assert.Equal(10.30M, repository.GetUnpostedSales().Single().GrandTotal);
            var storedValue = Checkout(10.00M, barcode: "SV3001");
            Assert.Equal(CreditHandlerTransactionStatus.Approved, Submit(storedValue));
            Assert.Equal(40.00M, storedValue.StoredValueInfo.Balance);

            config.SaveToDB(SettingNames.CREDITHANDLER_TIEREDPRICINGTYPE, "Discount");
            // Under Discount a card pays the plain 10.00, while stored value gets 0.30 off: 40.00
            // − 9.70 leaves 30.30.
            Assert.Equal(10.00M, Checkout(10.00M, new CardData { Track2 = GoodTrack, Track2Masked = GoodTrack }).GetGrandTotal());
            var discounted = Checkout(10.00M, barcode: "SV3001");
            Assert.Equal(0.30M, discounted.GetSaleTotal().TotalDiscounts);
            Assert.Equal(CreditHandlerTransactionStatus.Approved, Submit(discounted));
            Assert.Equal(30.30M, discounted.StoredValueInfo.Balance);
        }
    }
}
