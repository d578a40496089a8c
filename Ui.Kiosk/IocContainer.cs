/*
 * Builds the kiosk's service graph once at startup and returns a provider that hands out the same
 * instances. The data repository, configuration, language and domain services are created by hand
 * in dependency order and each is registered as a singleton instance. Devices and session
 * activities are then wired into those services, and every service is started on its own
 * thread-pool task. The view models are the only types the container constructs itself, so their
 * constructor parameters must resolve to the singletons registered here. Each service's
 * ServiceStarted event becomes a ServiceMessage on the default WeakReferenceMessenger, and
 * middleware reboot events close the app or restart the machine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Alert;
using Service.Configuration;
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
using Ui.Kiosk.ViewModel;

namespace Ui.Kiosk
{
    internal static class IocContainer
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each call builds a complete new set of services and starts them again, so this is meant
        /// to run once per process. The services are already running before BuildServiceProvider
        /// returns.
        /// </summary>
        public static IServiceProvider ConfigureServices()
        {
            var services = new ServiceCollection();

            // The relative path resolves against the process's current directory, not the
            // executable's folder, so the working directory must hold the Database folder.
            var equipmentRepository = new EquipmentRepositorySqlite(
                    $"Data Source=Database/EquipmentDB.sqlite");
            // Instances registered this way are shared by everything below. The provider does not
            // dispose instances it did not create, so their lifetime is owned here.
            services.AddSingleton<IEquipmentRepository>(equipmentRepository);

            var rng = new System.Random();
            // The identifier is the prefix, the local date as eight digits, then Next(9999), which
            // yields 0 to 9998 without zero padding. A draw of 42 appends "42" and a draw of 9998
            // appends "9998", so identifiers from the same day can differ in length.
            IConfigurationService configurationService = new ConfigurationService("DISCOVER" + DateTime.Now.ToString("yyyyMMdd") + rng.Next(9999), equipmentRepository);
            // The database values are loaded first and the XML file second. That order decides the
            // outcome when both sources supply the same setting.
            configurationService.LoadFromDB();
            configurationService.LoadFromFile("Config/Configuration.xml");
            // The variable is typed as IConfigurationService, so the generic argument is inferred
            // as the interface and consumers must ask for the interface, not ConfigurationService.
            services.AddSingleton(configurationService);

            // en_US is passed as the starting language. Unlike configuration, language files are
            // read before the database here.
            ILanguageService languageService = new LanguageService(Iso639languages.en_US, equipmentRepository);
            // GetFiles throws if the Languages folder is missing under the current directory. An
            // empty folder passes an empty array.
            languageService.LoadFromFile(Directory.GetFiles("Languages", "Language.*.xml"));
            languageService.LoadFromDB();
            services.AddSingleton(languageService);

            // The device service starts with no devices. They are added further down, before
            // StartAll is scheduled.
            var deviceService = new DeviceService();
            services.AddSingleton<IDeviceService>(deviceService);

            // The session service gets its activities later, after every service those activities
            // depend on exists.
            var sessionService = new SessionService(configurationService);
            services.AddSingleton<ISessionService>(sessionService);

            var creditHandlerService = new CreditHandlerService(deviceService, configurationService, equipmentRepository);
            services.AddSingleton<ICreditHandlerService>(creditHandlerService);

            var temperatureMonitorService = new TemperatureMonitorService(deviceService, configurationService, equipmentRepository);
            services.AddSingleton<ITemperatureMonitorService>(temperatureMonitorService);

            // The work area excludes the taskbar and is measured in WPF device-independent units.
            // A 1920x1080 screen with a visible taskbar has a work area height below 1080 and
            // selects MODEL19. A 1080x1920 portrait screen keeps both sides at or above 1080 and
            // selects MODEL16.
            MiddlewareVersion middlewareVersion;
            if((SystemParameters.WorkArea.Width < 1080) || (SystemParameters.WorkArea.Height < 1080))
            {
                middlewareVersion = MiddlewareVersion.MODEL19;
            }
            else
            {
                middlewareVersion = MiddlewareVersion.MODEL16;
            }
            // The middleware needs the temperature monitor and credit handler, so those two must
            // be constructed above this line.
            var middlewareService = new MiddlewareService(deviceService, temperatureMonitorService, creditHandlerService, configurationService, equipmentRepository, middlewareVersion);
            services.AddSingleton<IMiddlewareService>(middlewareService);

            var udpMessageService = new UdpMessageService(configurationService);
            services.AddSingleton<IUdpMessageService>(udpMessageService);

            // The alert service observes the device, temperature, session and credit services, so
            // it is created after all of them.
            var alertService = new AlertService(deviceService, temperatureMonitorService, sessionService, creditHandlerService, equipmentRepository);
            services.AddSingleton<IAlertService>(alertService);

            var UCBMonitorService = new UcbMonitorService(deviceService, configurationService);
            services.AddSingleton<IUcbMonitorService>(UCBMonitorService);

            // The shopping cart depends on the middleware instance, which ties it to the model
            // chosen from the screen size.
            var shoppingCartService = new ShoppingCartService(configurationService, middlewareService, creditHandlerService, equipmentRepository);
            services.AddSingleton<IShoppingCartService>(shoppingCartService);

            var fingerprintService = new FingerprintService(equipmentRepository, configurationService);
            services.AddSingleton<IFingerprintService>(fingerprintService);

            // This sets a layout variable that NLog targets can reference. It requires an NLog
            // configuration to be loaded already, since Configuration is dereferenced directly.
            LogManager.Configuration.Variables["serialNumber"] = Common.SerialNumber.GetMacAddress();

            // Each factory reads configuration to build its device and receives the device
            // service. Every device must be added here, before StartAll is queued below, to be
            // started with the rest.
            deviceService.AddDevice(BarcodeScanner.Factory(configurationService, deviceService));
            deviceService.AddDevice(BillValidator.Factory(configurationService, deviceService));
            deviceService.AddDevice(Camera.Factory(configurationService, deviceService));
            deviceService.AddDevice(CastlesTerminal.Factory(configurationService, deviceService));
            deviceService.AddDevice(FingerprintScanner.Factory(configurationService, deviceService));
            // The magnetic stripe reader is the only device given the language service.
            deviceService.AddDevice(MagneticStripeReader.Factory(configurationService, deviceService, languageService));
            deviceService.AddDevice(NayaxTerminal.Factory(configurationService, deviceService));
            deviceService.AddDevice(RfidReader.Factory(configurationService, deviceService));
            deviceService.AddDevice(SensorBoard.Factory(configurationService, deviceService));
            deviceService.AddDevice(UCB.Factory(configurationService, deviceService));

            // Activities are registered before the session service starts. Each one receives only
            // the services it uses.
            sessionService.AddActivity(new CheckoutActivity(equipmentRepository, sessionService, deviceService, creditHandlerService, shoppingCartService, udpMessageService, configurationService, fingerprintService));
            // The same idle instance is both registered as an activity and set as the session's
            // IdleActivity. Replacing one without the other would leave the session with two
            // different idle objects.
            IIdleActivity idleActivity = new IdleActivity(sessionService, deviceService, creditHandlerService, shoppingCartService);
            sessionService.AddActivity(idleActivity);
            sessionService.IdleActivity = idleActivity;
            sessionService.AddActivity(new DeviceTestsActivity(sessionService, deviceService));
            sessionService.AddActivity(new OperatorMenuActivity());
            sessionService.AddActivity(new ShoppingActivity(equipmentRepository, sessionService, deviceService, creditHandlerService, shoppingCartService, fingerprintService, configurationService));
            sessionService.AddActivity(new StoredValueActivity(sessionService, deviceService, creditHandlerService, fingerprintService, configurationService));
            sessionService.AddActivity(new StoredValueCashReloadActivity(sessionService, deviceService, creditHandlerService, equipmentRepository));
            sessionService.AddActivity(new StoredValueCreditReloadActivity(sessionService, deviceService, creditHandlerService));
            sessionService.AddActivity(new StoredValueRedeemPromoActivity(sessionService, creditHandlerService, deviceService));
            sessionService.AddActivity(new StoredValueFingerprintRegistrationActivity(sessionService, deviceService, creditHandlerService, fingerprintService));
            sessionService.AddActivity(new SVCRegistrationActivity(sessionService, deviceService, creditHandlerService));
            sessionService.AddActivity(new CashCheckoutActivity(sessionService, deviceService, creditHandlerService, shoppingCartService, UCBMonitorService, configurationService, equipmentRepository));

            // The client is attached before creditHandlerService.Start is queued, so the handler
            // has its client when it starts.
            creditHandlerService.SetCreditHandlerClient(CreditHandlerClient.Factory(deviceService, creditHandlerService, configurationService));

            // Each handler is subscribed before its Start is queued, so a ServiceStarted raised at
            // once on the pool thread is not missed. StartNew returns a task that is never
            // awaited, so the services start concurrently in no fixed order. An exception thrown
            // by Start stays inside its task and does not stop the others.
            alertService.ServiceStarted += AlertService_ServiceStarted;
            Task.Factory.StartNew(alertService.Start);

            deviceService.ServiceStarted += DeviceService_ServiceStarted;
            Task.Factory.StartNew(deviceService.StartAll);

            temperatureMonitorService.ServiceStarted += TemperatureMonitorService_ServiceStarted;
            Task.Factory.StartNew(temperatureMonitorService.Start);

            creditHandlerService.ServiceStarted += CreditHandlerService_ServiceStarted;
            Task.Factory.StartNew(creditHandlerService.Start);

            // Three events are wired on the middleware: start notification, app shutdown for a
            // soft reboot, and a full machine restart.
            middlewareService.ServiceStarted += MiddlewareService_ServiceStarted;
            middlewareService.SoftReboot += MiddlewareService_SoftReboot;
            middlewareService.Reboot += MiddlewareService_Reboot;
            Task.Factory.StartNew(middlewareService.Start);

            sessionService.ServiceStarted += SessionService_ServiceStarted;
            Task.Factory.StartNew(sessionService.Start);

            udpMessageService.ServiceStarted += UdpMessageService_ServiceStarted;
            Task.Factory.StartNew(udpMessageService.Start);

            shoppingCartService.ServiceStarted += ShoppingCartService_ServiceStarted;
            Task.Factory.StartNew(shoppingCartService.Start);

            fingerprintService.ServiceStarted += FingerprintService_ServiceStarted;
            Task.Factory.StartNew(fingerprintService.Start);

            UCBMonitorService.ServiceStarted += UCBMonitorService_ServiceStarted;
            Task.Factory.StartNew(UCBMonitorService.Start);

            // Each view model is built on first resolve and then reused for the life of the
            // provider, so any state it keeps carries over between customer sessions.
            services.AddSingleton<AdminMainMenuViewModel>();
            services.AddSingleton<AdminConfigurationViewModel>();
            services.AddSingleton<AdminDeviceTestsViewModel>();
            services.AddSingleton<AdminChangesNotSavedViewModel>();
            services.AddSingleton<AdminConfigInfoViewModel>();
            services.AddSingleton<AdminLogOutViewModel>();
            services.AddSingleton<AdminSendTestsReportViewModel>();
            services.AddSingleton<AdBannerViewModel>();
            services.AddSingleton<AddCashViewModel>();
            services.AddSingleton<AddCashProcessingViewModel>();
            services.AddSingleton<AddCashFailureViewModel>();
            services.AddSingleton<AddCreditViewModel>();
            services.AddSingleton<AddCreditProcessingViewModel>();
            services.AddSingleton<AddCreditFailureViewModel>();
            services.AddSingleton<AddCreditSuccessViewModel>();
            services.AddSingleton<AddCreditPresentCardViewModel>();
            services.AddSingleton<AdminLogInViewModel>();
            services.AddSingleton<AdvertisementDetailsViewModel>();
            services.AddSingleton<AgeRestrictionsViewModel>();
            services.AddSingleton<AgeRestrictionsPinFailedViewModel>();
            services.AddSingleton<CameraViewModel>();
            services.AddSingleton<CashBoxRemovedViewModel>();
            services.AddSingleton<CashCheckoutViewModel>();
            services.AddSingleton<ChangePinViewModel>();
            services.AddSingleton<CheckoutProcessingCreditViewModel>();
            services.AddSingleton<CheckoutProcessingStoredValueViewModel>();
            services.AddSingleton<CheckoutViewModel>();
            services.AddSingleton<CheckoutFailureViewModel>();
            services.AddSingleton<CheckoutFailureInsufficientFundsViewModel>();
            services.AddSingleton<CheckoutFailureNotRegisteredBarcodeViewModel>();
            services.AddSingleton<CheckoutSuccessViewModel>();
            services.AddSingleton<CurrentControlViewModel>();
            services.AddSingleton<DialogMessageViewModel>();
            services.AddSingleton<DebugStatusViewModel>();
            services.AddSingleton<FingerprintRegistrationViewModel>();
            services.AddSingleton<FingerprintRegistrationProcessingViewModel>();
            services.AddSingleton<ForgetPinViewModel>();
            services.AddSingleton<HelpViewModel>();
            services.AddSingleton<HeaderViewModel>();
            services.AddSingleton<HotButtonsViewModel>();
            services.AddSingleton<HorizontalButtonMenuViewModel>();
            services.AddSingleton<KeyboardViewModel>();
            services.AddSingleton<LogInViewModel>();
            services.AddSingleton<LogInAccountViewModel>();
            services.AddSingleton<LandscapeViewModel>();
            services.AddSingleton<LanguageViewModel>();
            services.AddSingleton<MainViewModel>();
            services.AddSingleton<MainMenuViewModel>();
            services.AddSingleton<ManualEntryViewModel>();
            services.AddSingleton<NewAccountRegistrationViewModel>();
            services.AddSingleton<OperatorMenuViewModel>();
            services.AddSingleton<PotraitViewModel>();
            services.AddSingleton<Ui.Kiosk.ViewModel.ProductButtonViewModel>();
            services.AddSingleton<ProductInfoViewModel>();
            services.AddSingleton<ProductListViewModel>();
            services.AddSingleton<ProductSearchViewModel>();
            services.AddSingleton<PendingTransactionViewModel>();
            services.AddSingleton<ReceiptEmailViewModel>();
            services.AddSingleton<ReceiptEmailSentSuccessfullyViewModel>();
            services.AddSingleton<ReceiptEmailValidationFailedViewModel>();
            services.AddSingleton<ReceiptSMSViewModel>();
            services.AddSingleton<ReceiptSMSSentSuccessfullyViewModel>();
            services.AddSingleton<ReceiptSMSValidationFailedViewModel>();
            services.AddSingleton<RedeemPromoCodeViewModel>();
            services.AddSingleton<RedeemPromoCodeProcessingViewModel>();
            services.AddSingleton<RedeemPromoCodeFailureViewModel>();
            services.AddSingleton<RedeemPromoCodeSuccessViewModel>();
            services.AddSingleton<RemoveProductConfirmationViewModel>();
            services.AddSingleton<RestartingServicesViewModel>();
            services.AddSingleton<RestartConfirmationViewModel>();
            services.AddSingleton<ScreenSaverViewModel>();
            services.AddSingleton<ShoppingCartViewModel>();
            services.AddSingleton<ShowSnapshotViewModel>();
            services.AddSingleton<StoredValueAccountEditPINViewModel>();
            services.AddSingleton<StoredValueExistingAccountViewModel>();
            services.AddSingleton<StoredValueManageProcessingViewModel>();
            services.AddSingleton<StoredValueManageUserInputViewModel>();
            services.AddSingleton<SVCCardInfoViewModel>();
            services.AddSingleton<SVCConfirmationViewModel>();
            services.AddSingleton<SVCSwipeCardViewModel>();
            services.AddSingleton<SVCUserInfoViewModel>();
            services.AddSingleton<TimeAndWeatherViewModel>();
            services.AddSingleton<UserAccountFailureViewModel>();
            services.AddSingleton<UserAccountViewModel>();
            services.AddSingleton<WelcomeMessageViewModel>();
            // The Data Usage view model is one of the admin screens.
            services.AddSingleton<Ui.Kiosk.ViewModel.AdminDataUsageViewModel>();
            // The returned provider serves both the pre-built service instances and the lazily
            // built view models.
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Runs on whatever thread raised ServiceStarted, usually the thread-pool task that ran
        /// Start, so recipients are not on the UI thread. A recipient registered after this send
        /// never receives the message, because the messenger does not replay earlier messages. The
        /// other ServiceStarted handlers below follow the same pattern with their own text.
        /// </summary>
        private static void UCBMonitorService_ServiceStarted(object sender, EventArgs e)
        {
            var message = new ServiceMessage();
            message.Notification = "Ucb Monitor Service Starts..";
            WeakReferenceMessenger.Default.Send(message);
        }

        private static void FingerprintService_ServiceStarted(object sender, EventArgs e)
        {
            var message = new ServiceMessage();
            message.Notification = "Fingerprint Service Starts..";
            WeakReferenceMessenger.Default.Send(message);
        }

        private static void ShoppingCartService_ServiceStarted(object sender, EventArgs e)
        {
            var message = new ServiceMessage();
            message.Notification = "Shopping Cart Service Starts..";
            WeakReferenceMessenger.Default.Send(message);
        }

        private static void UdpMessageService_ServiceStarted(object sender, EventArgs e)
        {
            var message = new ServiceMessage();
            message.Notification = "Udp Message Service Starts..";
            WeakReferenceMessenger.Default.Send(message);
        }

        private static void SessionService_ServiceStarted(object sender, EventArgs e)
        {
            var message = new ServiceMessage();
            message.Notification = "Session Service Starts..";
            WeakReferenceMessenger.Default.Send(message);
        }

        private static void MiddlewareService_ServiceStarted(object sender, EventArgs e)
        {
            var message = new ServiceMessage();
            message.Notification = "Middleware Service Starts..";
            WeakReferenceMessenger.Default.Send(message);
        }

        private static void CreditHandlerService_ServiceStarted(object sender, EventArgs e)
        {
            var message = new ServiceMessage();
            message.Notification = "Credit Handler Service Starts..";
            WeakReferenceMessenger.Default.Send(message);
        }

        private static void TemperatureMonitorService_ServiceStarted(object sender, EventArgs e)
        {
            var message = new ServiceMessage();
            message.Notification = "Temperature Monitor Service Starts..";
            WeakReferenceMessenger.Default.Send(message);
        }

        private static void DeviceService_ServiceStarted(object sender, EventArgs e)
        {
            var message = new ServiceMessage();
            message.Notification = "Device Service Starts..";
            WeakReferenceMessenger.Default.Send(message);
        }

        private static void AlertService_ServiceStarted(object sender, EventArgs e)
        {
            var message = new ServiceMessage();
            message.Notification = "Alert Service Starts..";
            WeakReferenceMessenger.Default.Send(message);
        }

        /// <summary>
        /// The event can arrive on a background thread, and the Application object belongs to the
        /// UI dispatcher, so Shutdown is marshalled there. Invoke blocks the raising thread until
        /// the dispatcher has run the call.
        /// </summary>
        private static void MiddlewareService_SoftReboot(object sender, EventArgs e) => Application.Current.Dispatcher.Invoke(() => {
            Application.Current.Shutdown();
        });

        /// <summary>
        /// A hard reboot restarts the whole machine rather than only closing this process.
        /// </summary>
        private static void MiddlewareService_Reboot(object sender, EventArgs e)
        {
            Reboot();
        }

        /// <summary>
        /// Starts shutdown.exe with -r to restart and -t 1 for a one-second delay, with no console
        /// window. The call returns once the process is launched and does not wait for it to
        /// finish. It is public, so other code can trigger the same restart.
        /// </summary>
        public static void Reboot()
        {
            Process.Start(new ProcessStartInfo
            {
                CreateNoWindow = true,
                FileName = "shutdown.exe",
                Arguments = "-r -t 1"
            });
        }
    }
}
