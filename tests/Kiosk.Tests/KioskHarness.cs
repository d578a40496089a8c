using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataModel;
using DataModel.Repositories;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Device;
using Service.Fingerprint;
using Service.Language;
using Service.Middleware;
using Service.Session;
using Service.ShoppingCart;
using Service.TemperatureMonitor;
using Service.UcbMonitor;
using Service.UdpMessage;
using Ui.Kiosk;
using Xunit;

namespace Kiosk.Tests
{
    // The kiosk as IocContainer (Ui.Kiosk/IocContainer.cs) joins it, but the WPF
    // ShoppingActivity and the view models: a temp database, the Demo processor with two accounts, the device stand-ins.
    public sealed class KioskHarness : IDisposable
    {
        public const string GoodCard = ";4111111111111111=3012101000000000?";

        /// <summary>
        /// Two stored-value accounts with balances 20.00 and 1.00; their identities SV1001 and
        /// SV2001 start with "SV", one of the prefixes saved as CREDITHANDLER_STOREDVALUEPREFIXES,
        /// so scanning either one opens that account.
        /// </summary>
        private const string Accounts = "[" +
            "{\"AccountId\":\"DA100001\",\"FirstName\":\"Ann\",\"LastName\":\"Lee\",\"Email\":\"ann@example.com\",\"PhoneNumber\":\"5551234567\",\"PinNumber\":\"123456\",\"Balance\":20.00,\"Identities\":[\"SV1001\"]}," +
            "{\"AccountId\":\"DA100002\",\"FirstName\":\"Bob\",\"LastName\":\"Ray\",\"Email\":\"bob@example.com\",\"PhoneNumber\":\"5559876543\",\"PinNumber\":\"222222\",\"Balance\":1.00,\"Identities\":[\"SV2001\"]}]";

        /// <summary>
        /// A GUID in the name gives each harness its own database, so harnesses never share state;
        /// Dispose deletes this file.
        /// </summary>
        private readonly string dbFile = Path.Combine(Path.GetTempPath(), $"jobs-{Guid.NewGuid()}.sqlite");

        public EquipmentRepositorySqlite Repository { get; }
        public ConfigurationService Configuration { get; }
        public DeviceService Devices { get; }
        public SessionService Session { get; }
        public CreditHandlerService CreditHandler { get; }
        public ShoppingCartService Cart { get; }
        public FingerprintService Fingerprints { get; }
        public UcbMonitorService Ucb { get; }

        public BarcodeScanner Scanner => (BarcodeScanner)Devices.GetDevice<IBarcodeScanner>();
        public MagneticStripeReader CardReader => (MagneticStripeReader)Devices.GetDevice<IMagneticStripeReader>();
        public BillValidator Bills => (BillValidator)Devices.GetDevice<IBillValidator>();
        public FingerprintScanner Fingers => (FingerprintScanner)Devices.GetDevice<IFingerprintScanner>();

        /// <summary>
        /// The two parameters are written as session settings, so a test can shorten the session
        /// clock; with the defaults, "100" and "90" are saved.
        /// </summary>
        public KioskHarness(int sessionTickMilliseconds = 100, int sessionTimeoutTicks = 90)
        {
            Repository = new EquipmentRepositorySqlite($"Data Source={dbFile}");
            Configuration = new ConfigurationService("TEST", Repository);
            // Every device flag is saved as "true" before AddDevices runs, because each device
            // factory is given this configuration.
            foreach (string device in new[] { SettingNames.DEVICES_BARCODESCANNERENABLED, SettingNames.DEVICES_BILLVALIDATORENABLED, SettingNames.CAMERAENABLED,
                SettingNames.DEVICES_CASTLESTERMINALENABLED, SettingNames.DEVICES_FINGERPRINTSCANNERENABLED, SettingNames.DEVICES_MAGNETICSTRIPEREADERENABLED,
                SettingNames.DEVICES_NAYAXTERMINALENABLED, SettingNames.DEVICES_RFIDREADERENABLED, SettingNames.DEVICES_SENSORBOARDENABLED, SettingNames.DEVICES_UCBENABLED })
            {
                Configuration.SaveToDB(device, "true");
            }
            // The response delay of "0" makes the Demo client answer at once; the promotion code
            // WELCOME5 is worth 5.00.
            Configuration.SaveToDB(SettingNames.CREDITHANDLER_CLIENT, "Demo");
            Configuration.SaveToDB(SettingNames.CREDITHANDLER_RESPONSEDELAYMILLISECONDS, "0");
            Configuration.SaveToDB(SettingNames.CREDITHANDLER_STOREDVALUEPREFIXES, "SV,6393");
            Configuration.SaveToDB(SettingNames.CREDITHANDLER_PROMOTIONCODES, "WELCOME5=5.00");
            Configuration.SaveToDB(SettingNames.CREDITHANDLER_FINGERPRINTENABLED, "true");
            Configuration.SaveToDB(SettingNames.CREDITHANDLER_DEMO_ACCOUNTS, Accounts);
            Configuration.SaveToDB(SettingNames.SESSION_TICKMILLISECONDS, sessionTickMilliseconds.ToString());
            Configuration.SaveToDB(SettingNames.SESSION_TIMEOUTSECONDS, sessionTimeoutTicks.ToString());
            // The idle timeout is set far above the session timeout.
            Configuration.SaveToDB(SettingNames.SESSION_IDLETIMEOUTSECONDS, "6000");

            // Services are built in dependency order: each constructor takes only services already
            // created above it.
            var languageService = new LanguageService(Iso639languages.en_US, Repository);
            Devices = new DeviceService();
            Session = new SessionService(Configuration);
            CreditHandler = new CreditHandlerService(Devices, Configuration, Repository);
            var temperatureMonitorService = new TemperatureMonitorService(Devices, Configuration, Repository);
            var middlewareService = new MiddlewareService(Devices, temperatureMonitorService, CreditHandler, Configuration, Repository, MiddlewareVersion.MODEL16);
            var udpMessageService = new UdpMessageService(Configuration);
            Ucb = new UcbMonitorService(Devices, Configuration);
            Cart = new ShoppingCartService(Configuration, middlewareService, CreditHandler, Repository);
            Fingerprints = new FingerprintService(Repository, Configuration);

            // Devices must be registered before the activities are created, since most activities
            // take the DeviceService.
            AddDevices(Devices, Configuration, languageService);

            Session.AddActivity(new CheckoutActivity(Repository, Session, Devices, CreditHandler, Cart, udpMessageService, Configuration, Fingerprints));
            // The idle activity is both registered and named as the session's IdleActivity.
            IIdleActivity idleActivity = new IdleActivity(Session, Devices, CreditHandler, Cart);
            Session.AddActivity(idleActivity);
            Session.IdleActivity = idleActivity;
            Session.AddActivity(new DeviceTestsActivity(Session, Devices));
            Session.AddActivity(new OperatorMenuActivity());
            Session.AddActivity(new StoredValueActivity(Session, Devices, CreditHandler, Fingerprints, Configuration));
            Session.AddActivity(new StoredValueCashReloadActivity(Session, Devices, CreditHandler, Repository));
            Session.AddActivity(new StoredValueCreditReloadActivity(Session, Devices, CreditHandler));
            Session.AddActivity(new StoredValueRedeemPromoActivity(Session, CreditHandler, Devices));
            Session.AddActivity(new StoredValueFingerprintRegistrationActivity(Session, Devices, CreditHandler, Fingerprints));
            Session.AddActivity(new SVCRegistrationActivity(Session, Devices, CreditHandler));
            Session.AddActivity(new CashCheckoutActivity(Session, Devices, CreditHandler, Cart, Ucb, Configuration, Repository));

            // The credit client is chosen by the factory from CREDITHANDLER_CLIENT ("Demo" here)
            // and must be set before CreditHandler.Start.
            CreditHandler.SetCreditHandlerClient(CreditHandlerClient.Factory(Devices, CreditHandler, Configuration));

            // Start order: devices first, then credit handler, cart and finally the session, which
            // begins driving the activities.
            Devices.StartAll();
            CreditHandler.Start();
            Cart.Start();
            Session.Start();
        }

        public void Dispose()
        {
            Session.Stop();
            // An IOException while deleting is ignored so a locked file cannot fail the test's
            // teardown.
            try { File.Delete(dbFile); } catch (IOException) { }
        }

        public T Activity<T>(bool focus = false) where T : ISessionActivity
        {
            // The focus flag is passed on to the session unchanged.
            return Session.GetActivity<T>(focus);
        }

        // What ShoppingActivity.AddItem does for scanned products: one product per price, each added to the cart.
        public void FillCart(params decimal[] prices)
        {
            // Products get codes, names and barcodes from their 1-based position: FillCart(1.50m,
            // 2m) makes P1 "Item 1" with barcode "000001" and P2 "Item 2" with "000002"; from the
            // tenth price on, the barcode grows to seven characters, such as "0000010".
            var products = prices.Select((price, i) => new Product { Code = $"P{i + 1}", Name = $"Item {i + 1}", Price = price, Barcodes = $"00000{i + 1}" }).ToList();
            // Products are stored before they go into the cart.
            Repository.UpsertProducts(products);
            products.ForEach(p => Cart.AddItem(p, p.Barcodes));
        }

        // What MainViewModel and the checkout processing view models do: on the "Checkout" activity message they listen to
        // the checkout's result. Completes with the transaction once the checkout activity has completed.
        public Task<TransactionData> NextCheckout()
        {
            // RunContinuationsAsynchronously keeps the awaiting test code from running inside the
            // event handler that completes the task.
            var result = new TaskCompletionSource<TransactionData>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The checkout activity is looked up once, when this method is called, so the call
            // must come before the action that starts the checkout.
            var checkout = Session.GetActivity<ICheckoutActivity>();
            TransactionData answer = null;
            // Success and failure only record the transaction; the task completes later, on
            // Completed, with whichever of them came last, or with null if neither fired.
            EventHandler<TransactionData> done = (s, e) => answer = e;
            EventHandler completed = null;
            // The handler detaches all three subscriptions before completing, so one call observes
            // exactly one checkout.
            completed = (s, e) =>
            {
                checkout.CheckoutSuccess -= done;
                checkout.CheckoutFailed -= done;
                checkout.Completed -= completed;
                result.TrySetResult(answer);
            };
            EventHandler<string> detected = null;
            detected = (s, message) =>
            {
                // Only the "Checkout" activity message arms the checkout listeners; other messages
                // are ignored and the subscription stays in place.
                if (message == "Checkout")
                {
                    Session.SessionActivityDetected -= detected;
                    checkout.CheckoutSuccess += done;
                    checkout.CheckoutFailed += done;
                    checkout.Completed += completed;
                }
            };
            Session.SessionActivityDetected += detected;
            return result.Task;
        }

        // What StoredValueManageProcessingViewModel listens to: the next answer of the stored-value activity, with its event.
        public Task<(string Event, TransactionData Transaction)> NextAccountAnswer()
        {
            var result = new TaskCompletionSource<(string, TransactionData)>(TaskCreationOptions.RunContinuationsAsynchronously);
            var account = Session.GetActivity<IStoredValueActivity>();
            // The first of the four events decides the result; TrySetResult ignores any later
            // ones.
            EventHandler<TransactionData> infoSuccess = (s, e) => result.TrySetResult(("GetInfoSuccess", e));
            EventHandler<TransactionData> infoFailure = (s, e) => result.TrySetResult(("GetInfoFailure", e));
            EventHandler<TransactionData> registrationSuccess = (s, e) => result.TrySetResult(("RegistrationSuccess", e));
            EventHandler<TransactionData> registrationFailure = (s, e) => result.TrySetResult(("RegistrationFailure", e));
            account.GetInfoSuccess += infoSuccess;
            account.GetInfoFailure += infoFailure;
            account.RegistrationSuccess += registrationSuccess;
            account.RegistrationFailure += registrationFailure;
            // Once the task completes, all four handlers are detached so a later call starts with
            // a clean listener set.
            result.Task.ContinueWith(t =>
            {
                account.GetInfoSuccess -= infoSuccess;
                account.GetInfoFailure -= infoFailure;
                account.RegistrationSuccess -= registrationSuccess;
                account.RegistrationFailure -= registrationFailure;
            });
            return result.Task;
        }

        // An account barcode scanned at the idle screen, up to the account screen: the stored-value activity's transaction.
        public TransactionData OpenAccount(string barcode)
        {
            // Subscribing before the scan matters: an answer raised during ScanBarcode would
            // otherwise be missed and Wait would time out.
            var answer = NextAccountAnswer();
            Scanner.ScanBarcode(barcode);
            Assert.Equal("GetInfoSuccess", Wait(answer).Event);
            // The transaction is read from the activity after the GetInfoSuccess assertion, so it
            // belongs to the scanned account.
            return Session.GetActivity<IStoredValueActivity>().Transaction;
        }

        /// <summary>
        /// The caller supplies the subscription, for example h =&gt; x.Event += h; the task
        /// completes with the first event's argument, and the handler is never removed.
        /// </summary>
        public static Task<T> Once<T>(Action<EventHandler<T>> subscribe)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribe((s, e) => result.TrySetResult(e));
            return result.Task;
        }

        /// <summary>
        /// For plain EventHandler events the task carries the sender, since the arguments hold
        /// nothing.
        /// </summary>
        public static Task<object> Once(Action<EventHandler> subscribe)
        {
            var result = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribe((s, e) => result.TrySetResult(s));
            return result.Task;
        }

        // The devices, as IocContainer adds them.
        public static void AddDevices(DeviceService devices, IConfigurationService configuration, ILanguageService languageService)
        {
            // Ten devices, one of each kind; only the magnetic stripe reader also takes the
            // language service.
            devices.AddDevice(BarcodeScanner.Factory(configuration, devices));
            devices.AddDevice(BillValidator.Factory(configuration, devices));
            devices.AddDevice(Camera.Factory(configuration, devices));
            devices.AddDevice(CastlesTerminal.Factory(configuration, devices));
            devices.AddDevice(FingerprintScanner.Factory(configuration, devices));
            devices.AddDevice(MagneticStripeReader.Factory(configuration, devices, languageService));
            devices.AddDevice(NayaxTerminal.Factory(configuration, devices));
            devices.AddDevice(RfidReader.Factory(configuration, devices));
            devices.AddDevice(SensorBoard.Factory(configuration, devices));
            devices.AddDevice(UCB.Factory(configuration, devices));
        }

        public static T Wait<T>(Task<T> task)
        {
            // After 20000 ms the assertion fails the test; a faulted task makes Result throw an
            // AggregateException.
            Assert.True(task.Wait(20000), "no answer within 20 s");
            return task.Result;
        }
    }
}
