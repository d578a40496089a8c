/*
 * Runs the kiosk's administrative device test screen. When the view loads it fetches the hardware
 * devices and builds a list of DeviceTest entries, each holding Test rows. After every change it
 * redraws the whole result table in code into TestsPanel. Results arrive in two ways: command
 * handlers that run a check directly (printer, sound, UDP message and endpoint pings), and the
 * TestPerformed event of the session's device test activity, which reports scans, swipes, bill
 * inserts and sensor readings. Most changes update Test entries, reassign DeviceTests and then
 * call DisplayTests. ViewLoaded must run before any other command, because it sets the device
 * fields and DeviceTest objects the rest of the code reads.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Middleware.Handlers;
using Service.Session;
using Service.UdpMessage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Image = System.Windows.Controls.Image;

namespace Ui.Kiosk
{
    /// <summary>
    /// DisplayTests also reaches the command properties by name, through bindings it builds in
    /// code. Renaming a command property therefore breaks those buttons without a compile error.
    /// </summary>
    public class AdminDeviceTestsViewModel : ObservableObject
    {
        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Scratch map shared by the endpoint ping checks. Each check passes it to
        /// NetworkTester.Ping, looks for an entry keyed by its own base address to decide on
        /// failure, then clears it. TestAllNetwork locks on this same object around each check.
        /// </summary>
        private Dictionary<string, string> errorMessage = new Dictionary<string, string>();

        public ICommand AdministrativeMenuCommand { get; private set; }

        public ICommand ConfigurationMenuCommand { get; private set; }

        public ICommand EquApiCommand { get; private set; }

        public ICommand EquApiV2Command { get; private set; }

        public ICommand HeartlandTestCommand { get; private set; }

        public ICommand HerculesTestCommand { get; private set; }

        public ICommand LynxTestCommand { get; private set; }

        public ICommand NetworkTestCommand { get; private set; }

        public ICommand NetworkTestAllCommand { get; private set; }

        public ICommand RefreshSensorBoardCommand { get; private set; }

        public ICommand ResetTestCommand { get; private set; }

        public ICommand ResetAllTestsCommand { get; private set; }

        public ICommand ScanFingerprintCommand { get; private set; }

        public ICommand SendReportCommand { get; private set; }

        public ICommand TeamViewerCommand { get; private set; }

        public ICommand TestPrinterCommand { get; private set; }

        public ICommand TestSoundCommand { get; private set; }

        public ICommand SendMessageCommand { get; private set; }

        public ICommand ViewLoadedCommand { get; private set; }

        public ICommand ViewUnloadedCommand { get; private set; }

        /// <summary>
        /// The full list of devices shown on screen. Handlers read this list, change its entries in
        /// place and assign the same reference back. The setter raises PropertyChanged on every
        /// assignment, but the drawn table only changes when DisplayTests rebuilds it.
        /// </summary>
        public List<DeviceTest> DeviceTests
        {
            get
            {
                return _deviceTests;
            }
            set
            {
                _deviceTests = value;
                OnPropertyChanged("DeviceTests");
            }
        }

        /// <summary>
        /// PrinterTest, SoundTest and UdpMessageTest are standalone entries created in ViewLoaded.
        /// CreateTests copies their Tests, Status and Online into the entries it puts in
        /// DeviceTests, and ResetTests resets the printer and sound ones along with the list.
        /// </summary>
        public DeviceTest PrinterTest
        {
            get
            {
                return _printerTest;
            }
            set
            {
                _printerTest = value;
                OnPropertyChanged("PrinterTest");
            }
        }

        public DeviceTest SoundTest
        {
            get
            {
                return _soundTest;
            }
            set
            {
                _soundTest = value;
                OnPropertyChanged("SoundTest");
            }
        }

        /// <summary>
        /// Container the view shows for the result table. DisplayTests clears and refills its
        /// children on each call, and ViewLoaded replaces it with a new empty panel.
        /// </summary>
        public StackPanel TestsPanel
        {
            get
            {
                return _testsPanel;
            }
            set
            {
                _testsPanel = value;
                OnPropertyChanged("TestsPanel");
            }
        }

        public DeviceTest UdpMessageTest
        {
            get
            {
                return _udpMessageTest;
            }
            set
            {
                _udpMessageTest = value;
                OnPropertyChanged("UdpMessageTest");
            }
        }

        public ScrollViewer svMain 
        {
            get
            {
                return _svMain;
            }
            set
            {
                _svMain = value;
                OnPropertyChanged("svMain");
            }
        }

        public string TestCameraText
        {
            get
            {
                return _testCameraText;
            }
            set
            {
                _testCameraText = value;
                OnPropertyChanged("TestCameraText");
            }
        }

        public string AdminMenuText 
        { 
            get
            {
                return _adminMenuText;
            }
            set
            {
                _adminMenuText = value;
                OnPropertyChanged("AdminMenuText");
            }
        }

        public string ConfigText 
        { 
            get
            {
                return _configurationText;
            }
            set
            {
                _configurationText = value;
                OnPropertyChanged("ConfigText");
            }
        }

        public string DeviceTestsText
        {
            get
            {
                return _deviceTestsText;
            }
            set
            {
                _deviceTestsText = value;
                OnPropertyChanged("DeviceTestsText");
            }
        }

        public string BackToTopText
        {
            get
            {
                return _backToTopText;
            }
            set
            {
                _backToTopText = value;
                OnPropertyChanged("BackToTopText");
            }
        }

        public UserControl CameraControl
        {
            get
            {
                return _cameraControl;
            }
            set
            {
                _cameraControl = value;
                OnPropertyChanged("CameraControl");
            }
        }

        public UserControl Camera { get; set; }

        public List<Test> NetworkTests { get; set; }

        private List<DeviceTest> _deviceTests;

        private DeviceTest _printerTest;

        private DeviceTest _soundTest;

        private StackPanel _testsPanel;

        private DeviceTest _udpMessageTest;

        private ScrollViewer _svMain;

        private string _testCameraText;

        private string _adminMenuText;

        private string _configurationText;

        private string _deviceTestsText;

        private string _backToTopText;

        private UserControl _cameraControl;

        /// <summary>
        /// Created once with the view model and passed to the stored value account check in
        /// HerculesTest. Nothing in this class assigns its members.
        /// </summary>
        private TransactionData transactionDto = new TransactionData();

        private readonly IConfigurationService configurationService;

        private readonly ICreditHandlerService creditHandlerService;

        private readonly ILanguageService languageService;

        private IDeviceTestsActivity deviceTestsActivity;

        private IDeviceService deviceService;

        private ISessionService sessionService;

        /// <summary>
        /// The device handles are fetched in ViewLoaded. CreateTests calls GetType and Status on
        /// each of them, so they must be non-null by the time CreateTests runs.
        /// </summary>
        private IMagneticStripeReader msr;

        private IBarcodeScanner bcs;

        private IBillValidator bVal;

        private IFingerprintScanner fps;

        private ISensorBoard sb;

        private IUdpMessageService udp;

        /// <summary>
        /// Label for the fingerprint button, read by DisplayTests when it draws that button.
        /// StartFPCapture switches it to the waiting text, and the TestPerformed handler switches
        /// it back when a fingerprint result arrives.
        /// </summary>
        private string fpButtonText;

        private HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Only stores the services and wires the commands. Device lookups, the event subscription
        /// and building the tests all happen in ViewLoaded.
        /// </summary>
        public AdminDeviceTestsViewModel(IDeviceService deviceService, ISessionService sessionService, ILanguageService languageService, IConfigurationService configurationService, IUdpMessageService udp,
            ICreditHandlerService creditHandlerService)
        {
            this.deviceService = deviceService;
            this.sessionService = sessionService;
            this.languageService = languageService;
            this.configurationService = configurationService;
            this.creditHandlerService = creditHandlerService;
            this.udp = udp;

            AdministrativeMenuCommand = new RelayCommand(GotoAdministrativeMenu);
            ConfigurationMenuCommand = new RelayCommand(GotoConfigurationMenu);
            // The Test-typed commands receive the Test whose button was pressed, bound as
            // CommandParameter in DisplayTests. ResetTestCommand takes object because it receives
            // either a device name string or a device Type.
            EquApiCommand = new RelayCommand<Test>(EquApiTest);
            HeartlandTestCommand = new RelayCommand<Test>(HeartlandTest);
            HerculesTestCommand = new RelayCommand<Test>(HerculesTest);
            LynxTestCommand = new RelayCommand<Test>(LynxTest);
            NetworkTestCommand = new RelayCommand<Test>(NetworkIndTests);
            NetworkTestAllCommand = new RelayCommand(TestAllNetwork);
            RefreshSensorBoardCommand = new RelayCommand(RefreshSensorBoard);
            ResetAllTestsCommand = new RelayCommand(ResetTests);
            ResetTestCommand = new RelayCommand<object>(ResetTest);
            ScanFingerprintCommand = new RelayCommand(StartFPCapture);
            SendReportCommand = new RelayCommand(SendReport);
            TestPrinterCommand = new RelayCommand(TestPrinter);
            TestSoundCommand = new RelayCommand(TestSound);
            SendMessageCommand = new RelayCommand(SendUdpMessage);
            TeamViewerCommand = new RelayCommand<Test>(TeamViewerTest);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);

            CameraControl = new CameraControl();
        }

        /// <summary>
        /// Runs on each load and rebuilds all state from scratch. The DeviceTest objects and
        /// TestsPanel are recreated, so results from an earlier visit are not kept.
        /// </summary>
        private void ViewLoaded()
        {
            // The null-conditional leaves a field null when deviceService is null. CreateTests
            // would then fail when it calls GetType on that field.
            msr = deviceService?.GetDevice<IMagneticStripeReader>();
            bcs = deviceService?.GetDevice<IBarcodeScanner>();
            bVal = deviceService?.GetDevice<IBillValidator>();
            fps = deviceService?.GetDevice<IFingerprintScanner>();
            sb = deviceService?.GetDevice<ISensorBoard>();

            // The handler subscribed here is removed in ViewUnloaded, so a load followed by an
            // unload leaves no subscription behind. Two loads without an unload between them would
            // subscribe twice and record each result twice.
            deviceTestsActivity = sessionService.GetActivity<IDeviceTestsActivity>(true);
            deviceTestsActivity.TestPerformed += DeviceTestsActivity_TestPerformed;

            // The new panel is raised through the setter before CreateTests calls DisplayTests,
            // which clears and fills it.
            TestsPanel = new StackPanel();

            // These entries have no hardware interface and are keyed only by name. DisplayTests,
            // the test handlers and ResetTest all match on these same name strings.
            PrinterTest = new DeviceTest("PRINTER", languageService)
            { Status = TestStatus.UNTESTED, Online = false, Tests = new List<Test> { new Test("PRINT TEXT", null, TestStatus.UNTESTED) } };
            SoundTest = new DeviceTest("SOUND", languageService)
            { Status = TestStatus.UNTESTED, Online = false, Tests = new List<Test> { new Test("PLAY SOUND", null, TestStatus.UNTESTED) } };
            UdpMessageTest = new DeviceTest("UDPMESSAGE", languageService)
            { Status = TestStatus.UNTESTED, Online = false, Tests = new List<Test> { new Test("SEND MESSAGE", null, TestStatus.UNTESTED) } };

            AdminMenuText = languageService.GetValue("ADMINISTRATIVE_MENU");
            ConfigText = languageService.GetValue("CONFIGURATION");
            DeviceTestsText = languageService.GetValue("DEVICE_TESTS");
            BackToTopText = languageService.GetValue("BACK_TO_TOP");

            // Read here so the fingerprint button shows the normal scan label until StartFPCapture
            // changes it.
            fpButtonText = languageService.GetValue("SCAN_FINGERPRINT");

            CreateTests();
        }

        /// <summary>
        /// Detaches the handler added in ViewLoaded. It relies on ViewLoaded having set
        /// deviceTestsActivity first.
        /// </summary>
        private void ViewUnloaded()
        {
            deviceTestsActivity.TestPerformed -= DeviceTestsActivity_TestPerformed;
        }

        /// <summary>
        /// The parameter's runtime type decides how devices are matched. A string is compared with
        /// DeviceName, which covers the printer, sound and UDP entries whose DeviceType is null. A
        /// Type is compared with DeviceType, which covers the hardware and network entries. Any
        /// other value, including null, resets nothing but still triggers a redraw.
        /// </summary>
        private void ResetTest(object obj)
        {
            if (obj is string)
            {
                var tests = DeviceTests;
                // ToList takes the matches into a new list so ForEach can call Reset on each. The
                // list is assigned back only to raise change notification.
                tests.Where(x => x.DeviceName == (string)obj).ToList().ForEach(x => x.Reset());
                DeviceTests = tests;
            }
            else if (obj is Type)
            {
                var tests = DeviceTests;
                tests.Where(x => x.DeviceType == (Type)obj).ToList().ForEach(x => x.Reset());
                DeviceTests = tests;
            }

            DisplayTests();
        }

        /// <summary>
        /// Resets every entry in DeviceTests plus the standalone printer and sound entries, then
        /// redraws the table.
        /// </summary>
        private void ResetTests()
        {
            var tests = DeviceTests;
            tests.ToList().ForEach(x => x.Reset());
            PrinterTest.Reset();
            SoundTest.Reset();
            DeviceTests = tests;

            DisplayTests();
        }

        /// <summary>
        /// Hands the current list to the report view model resolved from the app's service
        /// provider. It then asks, through the weak messenger, for the report control to open in a
        /// dialog. The assignment comes first so the dialog opens with this screen's results.
        /// </summary>
        private void SendReport()
        {
            App.Current.Services.GetService<AdminSendTestsReportViewModel>().DeviceTests = DeviceTests;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = typeof(AdminSendTestsReportControl), Notification = "SendTestReport" });
        }

        /// <summary>
        /// The null checks restore the default single test for a standalone entry whose Tests list
        /// has been set to null.
        /// </summary>
        private void CreateTests()
        {
            if (PrinterTest.Tests == null)
            {
                PrinterTest.Tests = new List<Test> { new Test("PRINT TEXT", null, TestStatus.UNTESTED) };
            }

            if (SoundTest.Tests == null)
            {
                SoundTest.Tests = new List<Test> { new Test("PLAY SOUND", null, TestStatus.UNTESTED) };
            }

            if (UdpMessageTest.Tests == null)
            {
                UdpMessageTest.Tests = new List<Test> { new Test("SEND MESSAGE", null, TestStatus.UNTESTED) };
            }

            // Builds nine entries in display order: sound, printer, UDP message, barcode scanner,
            // bill validator, fingerprint scanner, stripe reader, sensor board and network tests.
            // For each hardware entry, the device's exact runtime type is compared with its mock
            // class. A match gives IGNORE and offline, so DisplayTests draws one summary row and
            // no reset button. Otherwise the entry starts UNTESTED, with Online taken from the
            // device's Status call. Bill tests carry the note value as an int; sensor board tests
            // carry a door state string or a sensor number from 1 to 5. The TestPerformed handler
            // matches results on these parameters.
            DeviceTests = new List<DeviceTest>
            {
                new DeviceTest("SOUND", languageService)
                {
                    // The first three entries take their Tests, Status and Online from the
                    // standalone PrinterTest, SoundTest and UdpMessageTest objects rather than
                    // fresh values.
                    Tests = SoundTest.Tests,
                    Status = SoundTest.Status,
                    Online = SoundTest.Online
                },
                new DeviceTest("PRINTER", languageService)
                {
                    Tests = PrinterTest.Tests,
                    Status = PrinterTest.Status,
                    Online = PrinterTest.Online
                },
                new DeviceTest("UDPMESSAGE", languageService)
                {
                    Tests = UdpMessageTest.Tests,
                    Status = UdpMessageTest.Status,
                    Online = UdpMessageTest.Online
                },
                new DeviceTest(typeof(IBarcodeScanner), "BARCODE SCANNER", languageService)
                {
                    Tests = new List<Test> { new Test("SCAN BARCODE TO VERIFY BARCODE READER", null, TestStatus.UNTESTED) },
                    Status = bcs.GetType() == typeof(MockBarcodeScanner) ? TestStatus.IGNORE : TestStatus.UNTESTED,
                    Online = bcs.GetType() == typeof(MockBarcodeScanner) ? false : bcs.Status()
                },
                new DeviceTest(typeof(IBillValidator), "BILL VALIDATOR", languageService)
                {
                    Tests = new List<Test> { new Test("Insert $1 Bill", 1, TestStatus.UNTESTED), 
                        new Test("Insert $5 Bill", 5, TestStatus.UNTESTED), 
                        new Test("Insert $10 Bill", 10, TestStatus.UNTESTED), 
                        new Test("Insert $20 Bill", 20, TestStatus.UNTESTED), 
                        new Test("Insert $50 Bill", 50, TestStatus.OPTIONAL), 
                        new Test("Insert $100 Bill", 100, TestStatus.OPTIONAL) 
                    },
                    Status = bVal.GetType() == typeof(MockBillValidator) ? TestStatus.IGNORE : TestStatus.UNTESTED,
                    Online = bVal.GetType() == typeof(MockBillValidator) ? false : bVal.Status()
                },
                new DeviceTest(typeof(IFingerprintScanner), "FINGERPRINT SCANNER", languageService)
                {
                    Tests = new List<Test> { new Test("SCAN FINGERPRINT TO VERIFY FINGERPRINT SCANNER", null, TestStatus.UNTESTED) },
                    Status = fps.GetType() == typeof(MockFingerprintScanner) ? TestStatus.IGNORE : TestStatus.UNTESTED,
                    Online = fps.GetType() == typeof(MockFingerprintScanner) ? false : fps.Status()
                },
                new DeviceTest(typeof(IMagneticStripeReader), "MAGNETIC STRIPE READER", languageService)
                {
                    Tests = new List<Test> { new Test("SWIPE CARD TO VERIFY MAGNETIC STRIPE READER", null, TestStatus.UNTESTED) },
                    Status = msr.GetType() == typeof(MockMagneticStripeReader) ? TestStatus.IGNORE : TestStatus.UNTESTED,
                    Online = msr.GetType() == typeof(MockMagneticStripeReader) ? false : msr.Status()
                },
                new DeviceTest(typeof(ISensorBoard), "SENSOR BOARD", languageService)
                {
                    Tests = new List<Test> {
                        new Test("DOOR OPENED", "OPENED", TestStatus.UNTESTED),
                        new Test("DOOR CLOSED", "CLOSED", TestStatus.UNTESTED),
                        new Test("TEMPERATURE SENSOR #1", 1, TestStatus.UNTESTED),
                        new Test("TEMPERATURE SENSOR #2", 2, TestStatus.UNTESTED),
                        new Test("TEMPERATURE SENSOR #3", 3, TestStatus.UNTESTED),
                        new Test("TEMPERATURE SENSOR #4", 4, TestStatus.UNTESTED),
                        new Test("TEMPERATURE SENSOR #5", 5, TestStatus.UNTESTED),
                    },
                    Status = sb.GetType() == typeof(MockSensorBoard) ? TestStatus.IGNORE : TestStatus.UNTESTED,
                    Online = sb.GetType() == typeof(MockSensorBoard) ? false : sb.Status()
                },
                new DeviceTest(typeof(NetworkTest), "NETWORK TESTS", languageService)
                {
                    Tests = new List<Test>
                    {
                        new Test("Equipment-api.kioskvendor.example", null, TestStatus.UNTESTED),
                        new Test("*.teamviewer.com", null, TestStatus.UNTESTED),
                        new Test("*.heartlandportico.com", null, TestStatus.UNTESTED),
                        new Test("hercules.kioskoperator.example", null, TestStatus.UNTESTED),
                        new Test("Lynx", null, TestStatus.UNTESTED)
                    },
                    Status = TestStatus.UNTESTED,
                    Online = true
                }
            };

            // Draws the new list straight away, so the table appears as soon as the view has
            // loaded.
            DisplayTests();
        }

        /// <summary>
        /// Builds the visual that TestPrinter sends to the printer. It is a grid with the logo in
        /// the first row, the kiosk name beside the current local time in the second, and a printer
        /// test heading in the third. Each placement uses row++, so each element lands in the next
        /// of the five equally weighted rows.
        /// </summary>
        private Grid BuildVisualElement()
        {
            int row = 0;
            var grid = new Grid()
            {
                Margin = new Thickness(20, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top
            };

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // BeginInit and EndInit bracket the property settings. OnLoad decodes the whole bitmap
            // into memory at load time rather than on first use, and IgnoreColorProfile skips any
            // embedded colour profile.
            BitmapImage imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.UriSource = new Uri("Images/LOGO.png", UriKind.Relative);
            imageSource.CacheOption = BitmapCacheOption.OnLoad;
            imageSource.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            imageSource.EndInit();
            var logo = new Image
            {
                Source = imageSource,
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            Grid.SetRow(logo, row++);
            grid.Children.Add(logo);

            var printerLabelStyle = System.Windows.Application.Current.FindResource("ReceiptHeaderLabel") as Style;

            var kioskInfoGrid = new Grid();
            kioskInfoGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            kioskInfoGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The kiosk name comes from the NAME setting. The timestamp in the second column uses
            // the current culture's default DateTime format.
            var txtblk = new TextBlock
            {
                Text = "Kiosk: " + configurationService.GetValue(SettingNames.NAME)
            };
            kioskInfoGrid.Children.Add(txtblk);

            txtblk = new TextBlock
            {
                Text = DateTime.Now.ToString()
            };

            Grid.SetColumn(txtblk, 1);
            kioskInfoGrid.Children.Add(txtblk);

            Grid.SetRow(kioskInfoGrid, row++);
            grid.Children.Add(kioskInfoGrid);

            var testPrintPanel = new StackPanel();

            txtblk = new TextBlock 
            {
                Text = "PRINTER TEST"
            };
            testPrintPanel.Children.Add(txtblk);
            Grid.SetRow(testPrintPanel, row++);
            grid.Children.Add(testPrintPanel);

            return grid;
        }

        /// <summary>
        /// Rebuilds the whole result table from DeviceTests on every call rather than updating it
        /// in place. Each device gets a header, a thick rule and a three-column grid (marks or
        /// buttons, test text, status). The grid has a heading row, then either one summary row or
        /// one row per test, then one row per action button. All of this runs inside
        /// Dispatcher.Invoke because WPF elements must be built and added on the UI thread, and the
        /// TestPerformed handler and the network tasks call it from other threads. When already on
        /// the UI thread, Invoke runs the delegate directly.
        /// </summary>
        private void DisplayTests()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Clearing first means a null DeviceTests leaves an empty panel.
                TestsPanel.Children.Clear();
                string resultText = string.Empty;

                if (DeviceTests != null)
                {
                    // Brushes and styles are looked up in application resources by key. A missing
                    // key makes FindResource throw, and a resource of the wrong type makes the as
                    // cast give null.
                    var blackBrush = System.Windows.Application.Current.FindResource("Black") as SolidColorBrush;
                    var lightBlueBrush = System.Windows.Application.Current.FindResource("Blue") as SolidColorBrush;
                    var whiteBrush = Brushes.White;
                    var configTextHeaderStyle = System.Windows.Application.Current.FindResource("ConfigurationTextBlockHeader") as Style;
                    var configTextStyle = System.Windows.Application.Current.FindResource("ConfigurationTextBlock") as Style;
                    var deviceTextStyle = System.Windows.Application.Current.FindResource("DeviceTestTextBlock") as Style;
                    var deviceMenuTextStyle = System.Windows.Application.Current.FindResource("ToolsMenuTextBlock") as Style;
                    var buttonStyle = System.Windows.Application.Current.FindResource("ConfigurationMenuButton") as Style;

                    foreach (var device in DeviceTests)
                    {
                        // row tracks the next free grid row for this device and restarts at 0 for
                        // each device grid.
                        int row = 0;
                        List<Button> buttons= new List<Button>();
                        buttons.Clear();

                        TestsPanel.Children.Add(new TextBlock { Text = device.DeviceName.ToUpper(), Style = configTextHeaderStyle });
                        TestsPanel.Children.Add(new Rectangle { Fill = blackBrush, Height = 4 });
                        
                        var deviceTestGrid = new Grid();
                        deviceTestGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        // Column weights of 1:2:1 give the middle test text column half of the
                        // grid's width.
                        deviceTestGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                        deviceTestGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        deviceTestGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                        // Row 0 holds the three column headings, each over its own bordered cell.
                        for (int index = 0; index < 3; index++)
                        {
                            var border = new Border() { BorderBrush = blackBrush, BorderThickness = new Thickness(1) };
                            Grid.SetRow(border, row);
                            Grid.SetColumn(border, index);
                            deviceTestGrid.Children.Add(border);

                            var txtblk = new TextBlock() { Style = configTextStyle, TextAlignment = TextAlignment.Center };
                            switch (index)
                            {
                                case 0:
                                    txtblk.Text = "TESTED";
                                    break;
                                case 1:
                                    txtblk.Text = "TEST";
                                    break;
                                case 2:
                                    txtblk.Text = "STATUS";
                                    break;
                                default:
                                    break;
                            }

                            Grid.SetRow(txtblk, row);
                            Grid.SetColumn(txtblk, index);
                            deviceTestGrid.Children.Add(txtblk);
                        }

                        row++;

                        // IGNORE and PASSED devices collapse to one summary row. An ignored device
                        // shows its State text coloured by OnlineColor, a passed one shows testing
                        // complete, and both show the device Status in the third column. Only
                        // devices with other statuses list their individual tests and get the
                        // extra action buttons.
                        if (device.Status == TestStatus.IGNORE || device.Status == TestStatus.PASSED)
                        {
                            deviceTestGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            var rowColor = blackBrush;

                            for (int index = 0; index < 3; index++)
                            {
                                var border = new Border() { BorderBrush = blackBrush, Background = Brushes.Transparent, BorderThickness = new Thickness(1) };
                                Grid.SetRow(border, row);
                                Grid.SetColumn(border, index);
                                deviceTestGrid.Children.Add(border);
                            }

                            var txtblk = new TextBlock() 
                            { 
                                Text = device.Status == TestStatus.IGNORE ? device.State?.ToString() : "TESTING COMPLETE", 
                                Style = deviceTextStyle,
                                Foreground = device.Status == TestStatus.IGNORE ? device.OnlineColor : device.StatusColor
                            };
                            Grid.SetRow(txtblk, row);
                            Grid.SetColumn(txtblk, 1);
                            deviceTestGrid.Children.Add(txtblk);

                            txtblk = new TextBlock { Text = device.Status.ToString(), Style = deviceTextStyle, Foreground = device.StatusColor };
                            Grid.SetRow(txtblk, row);
                            Grid.SetColumn(txtblk, 2);
                            deviceTestGrid.Children.Add(txtblk);

                            row++;
                        }
                        else
                        {
                            // Shading alternates starting from row 1. An odd row has a transparent
                            // background and black text; an even row has a light blue background
                            // and white text. So the first test row is plain and the second is
                            // shaded.
                            foreach (var tst in device.Tests)
                            {
                                deviceTestGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                                var rowColor = row % 2 == 0 ? whiteBrush : blackBrush;

                                for (int index = 0; index < 3; index++)
                                {
                                    var border = new Border() { BorderBrush = blackBrush, Background = row % 2 == 0 ? lightBlueBrush : Brushes.Transparent, BorderThickness = new Thickness(1) };
                                    Grid.SetRow(border, row);
                                    Grid.SetColumn(border, index);
                                    deviceTestGrid.Children.Add(border);
                                }

                                var testResultGrid = new Grid();
                                testResultGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
                                testResultGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                                testResultGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });

                                // Hardware and standalone tests show a check mark in the centre of
                                // the left cell when Tested is set. Network tests get a TEST
                                // button spanning the whole left cell instead.
                                if (device.DeviceType != typeof(NetworkTest))
                                {
                                    var checkMark = new Rectangle
                                    {
                                        Fill = new ImageBrush() { ImageSource = App.Current.FindResource("CheckMarkIcon") as BitmapImage },
                                        Stretch = Stretch.Uniform,
                                        Visibility = tst.Tested ? Visibility.Visible : Visibility.Collapsed
                                    };
                                    Grid.SetColumn(checkMark, 1);
                                    testResultGrid.Children.Add(checkMark);
                                }
                                else
                                {
                                    var btn = new Button() { Style = buttonStyle };
                                    var text = new TextBlock() { Text = "TEST", Style = deviceMenuTextStyle };
                                    btn.Content = text;
                                    // The command binding has only a path, so it resolves against
                                    // the data context the button inherits from wherever
                                    // TestsPanel is placed. The parameter binding uses the Test
                                    // itself as its source, and NetworkIndTests receives that
                                    // Test.
                                    btn.SetBinding(ButtonBase.CommandProperty, new System.Windows.Data.Binding("NetworkTestCommand"));
                                    btn.SetBinding(ButtonBase.CommandParameterProperty, new System.Windows.Data.Binding() { Source = tst });
                                    Grid.SetColumn(btn, 0);
                                    Grid.SetColumnSpan(btn, 3);
                                    testResultGrid.Children.Add(btn);
                                }

                                Grid.SetRow(testResultGrid, row);
                                Grid.SetColumn(testResultGrid, 0);
                                deviceTestGrid.Children.Add(testResultGrid);

                                // A test with a recorded Result shows it under its description on
                                // a second line.
                                resultText = string.IsNullOrEmpty(tst.Result) ? tst.Description : tst.Description + Environment.NewLine + tst.Result;
                                var txtblk = new TextBlock { Text = resultText, Style = deviceTextStyle, Foreground = rowColor };
                                Grid.SetRow(txtblk, row);
                                Grid.SetColumn(txtblk, 1);
                                deviceTestGrid.Children.Add(txtblk);

                                // The status colour is chosen by using the enum's integer value as
                                // an index into StatusColors. That sequence therefore needs one
                                // entry for every TestStatus value, in enum order.
                                txtblk = new TextBlock { Text = tst.Status.ToString(), Style = deviceTextStyle, Foreground = device.StatusColors.ElementAt((int)tst.Status) };
                                Grid.SetRow(txtblk, row);
                                Grid.SetColumn(txtblk, 2);
                                deviceTestGrid.Children.Add(txtblk);

                                row++;
                            }

                            // Extra buttons are collected in buttons and drawn after the test
                            // rows, one per row. The order of these checks sets their order on
                            // screen, and the reset button is added after all of them.
                            if (device.DeviceType == typeof(IFingerprintScanner))
                            {
                                var btn = new Button() { Style = buttonStyle };
                                btn.SetBinding(ButtonBase.CommandProperty, new System.Windows.Data.Binding("ScanFingerprintCommand"));
                                var text = new TextBlock() { Text = fpButtonText.ToUpper(), Style = deviceMenuTextStyle };
                                btn.Content = text;

                                buttons.Add(btn);
                            }

                            if (device.DeviceType == typeof(ISensorBoard))
                            {
                                var btn = new Button() { Style = buttonStyle };
                                btn.SetBinding(ButtonBase.CommandProperty, new System.Windows.Data.Binding("RefreshSensorBoardCommand"));
                                var text = new TextBlock() { Text = "REFRESH SENSOR BOARD READING", Style = deviceMenuTextStyle };
                                btn.Content = text;

                                buttons.Add(btn);
                            }

                            // Each pass of the loop replaces the previous parameter binding, so
                            // the last network test ends up as the CommandParameter.
                            // TestAllNetwork takes no parameter and reads the tests from
                            // DeviceTests instead.
                            if (device.DeviceType == typeof(NetworkTest))
                            {
                                var btn = new Button() { Style = buttonStyle };
                                btn.SetBinding(ButtonBase.CommandProperty, new System.Windows.Data.Binding("NetworkTestAllCommand"));

                                foreach (var tst in device.Tests)
                                {
                                    btn.SetBinding(ButtonBase.CommandParameterProperty, new System.Windows.Data.Binding() { Source = tst });
                                }

                                var text = new TextBlock() { Text = "TEST ALL", Style = deviceMenuTextStyle };
                                btn.Content = text;

                                buttons.Add(btn);
                            }

                            // Entries with no DeviceType are told apart by name. These names must
                            // match the ones given in ViewLoaded and CreateTests.
                            if (device.DeviceType == null)
                            {
                                if (device.DeviceName == "PRINTER")
                                {
                                    var btn = new Button() { Style = buttonStyle };
                                    btn.SetBinding(ButtonBase.CommandProperty, new System.Windows.Data.Binding("TestPrinterCommand"));
                                    var text = new TextBlock() { Text = "SEND TEST PRINT", Style = deviceMenuTextStyle };
                                    btn.Content = text;

                                    buttons.Add(btn);
                                }

                                if (device.DeviceName == "SOUND")
                                {
                                    var btn = new Button() { Style = buttonStyle };
                                    btn.SetBinding(ButtonBase.CommandProperty, new System.Windows.Data.Binding("TestSoundCommand"));
                                    var text = new TextBlock() { Text = "PLAY SOUND", Style = deviceMenuTextStyle };
                                    btn.Content = text;

                                    buttons.Add(btn);
                                }

                                if (device.DeviceName == "UDPMESSAGE")
                                {
                                    var btn = new Button() { Style = buttonStyle };
                                    btn.SetBinding(ButtonBase.CommandProperty, new System.Windows.Data.Binding("SendMessageCommand"));
                                    var text = new TextBlock() { Text = "SEND MESSAGE", Style = deviceMenuTextStyle };
                                    btn.Content = text;

                                    buttons.Add(btn);
                                }
                            }
                        }

                        // Ignored devices get no reset button. The parameter is the device name
                        // for name-keyed entries and the Type for all others, which is exactly
                        // what ResetTest branches on.
                        if (device.Status != TestStatus.IGNORE)
                        {
                            var btn = new Button() { Style = buttonStyle };
                            btn.SetBinding(ButtonBase.CommandProperty, new System.Windows.Data.Binding("ResetTestCommand"));

                            if (device.DeviceType == null)
                            {
                                btn.SetBinding(ButtonBase.CommandParameterProperty, new System.Windows.Data.Binding() { Source = device.DeviceName });
                            }
                            else
                            {
                                btn.SetBinding(ButtonBase.CommandParameterProperty, new System.Windows.Data.Binding() { Source = device.DeviceType });
                            }

                            var txt = new TextBlock() { Text = "RESET TEST", Style = deviceMenuTextStyle };
                            btn.Content = txt;

                            buttons.Add(btn);
                        }

                        // Button rows continue the same alternating shading after the test rows,
                        // with each button placed in the middle column.
                        foreach (var btn in buttons)
                        {
                            deviceTestGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            var rowColor = row % 2 == 0 ? whiteBrush : blackBrush;

                            for (int index = 0; index < 3; index++)
                            {
                                var border = new Border() { BorderBrush = blackBrush, Background = row % 2 == 0 ? lightBlueBrush : Brushes.Transparent, BorderThickness = new Thickness(1) };
                                Grid.SetRow(border, row);
                                Grid.SetColumn(border, index);
                                deviceTestGrid.Children.Add(border);
                            }

                            Grid.SetRow(btn, row);
                            Grid.SetColumn(btn, 1);
                            deviceTestGrid.Children.Add(btn);

                            row++;
                        }
                        // Each device block ends with a thick rule and a transparent 12-unit
                        // spacer before the next device.
                        TestsPanel.Children.Add(deviceTestGrid);
                        TestsPanel.Children.Add(new Rectangle { Fill = blackBrush, Height = 4 });
                        TestsPanel.Children.Add(new Rectangle { Fill = Brushes.Transparent, Height = 12 });
                    }
                }
            });
        }

        /// <summary>
        /// Only changes the fingerprint button label to the waiting text and redraws. The label
        /// goes back to the scan text when the TestPerformed handler receives a fingerprint result.
        /// </summary>
        private void StartFPCapture()
        {
            fpButtonText = languageService.GetValue("WAITING");

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                DisplayTests();
            });
        }

        /// <summary>
        /// Asks the device test activity for a new sensor board reading. Sensor board results are
        /// recorded on screen only in the TestPerformed handler.
        /// </summary>
        private void RefreshSensorBoard()
        {
            deviceTestsActivity.RefreshSensorBoard();
        }

        /// <summary>
        /// Sends one canceled sale whose single product name holds the kiosk name, subnet address
        /// and port from configuration, then reads udp.Result to grade the test. A true Result
        /// gives PASSED and online; false gives FAILED but still online. An exception is logged and
        /// leaves FAILED, offline and an empty result text. Every test of the UDP entry receives
        /// the same outcome.
        /// </summary>
        private void SendUdpMessage()
        {
            TestStatus status = TestStatus.FAILED;
            bool online = false;
            string result = string.Empty;
            var tests = DeviceTests;
            // FirstOrDefault gives null when no UDPMESSAGE entry with a null DeviceType exists.
            // The update after the try relies on CreateTests having added that entry.
            var device = tests.Where(x => x.DeviceType == null && x.DeviceName == "UDPMESSAGE").FirstOrDefault();

            try
            {
                var name = configurationService.GetValue(SettingNames.NAME);
                var port = configurationService.GetValue(SettingNames.UDPMESSAGE_PORT);
                var address = configurationService.GetValue(SettingNames.UDPMESSAGE_SUBNETADDRESS);
                var sales = new List<SaleData> { new SaleData() { Canceled = true, Processed = DateTime.Now, Products = new List<ProductData> { new ProductData { Count = 1, Name = $"{name} - {address} : {port}", Price = "" } } } };
                udp.SendMessage(sales);

                if (udp.Result)
                {
                    status = TestStatus.PASSED;
                    online = true;
                    result = "SEND UDPMESSAGE SUCCESSFUL";
                }
                else
                {
                    status = TestStatus.FAILED;
                    online = true;
                    result = "SEND UDPMESSAGE FAILED";
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An exception was thrown while attmpeting to send sales messages out");
            }

            // The update sits outside the try, so a failed send is still recorded and shown.
            device.Tests.ForEach(x =>
            { 
                x.Result = result;
                device.UpdateTest(x, status, online);
            });

            device = PrinterTest;
            // Reassigning the same list raises change notification before the redraw.
            DeviceTests = tests;
            DisplayTests();
        }

        /// <summary>
        /// Prints the BuildVisualElement layout on the local default print queue. PrintVisual sends
        /// the job without showing a dialog. A null default queue leaves the test FAILED with an
        /// empty result, just like an exception, which is logged.
        /// </summary>
        private void TestPrinter()
        {
            TestStatus status = TestStatus.FAILED;
            bool online = false;
            string result = string.Empty;
            var tests = DeviceTests;
            var device = tests.Where(x => x.DeviceType == null && x.DeviceName == "PRINTER").FirstOrDefault();

            try
            {
                // The using declarations dispose the print server and the queue when the method
                // ends, after printing has been handed off.
                using var localPrintServer = new LocalPrintServer();
                using var queue = localPrintServer.DefaultPrintQueue;

                if (queue != null)
                {
                    // PageMediaSize takes 1/96-inch units, so 264 by 960 is a 2.75 by 10 inch
                    // portrait page.
                    var printDlg = new System.Windows.Controls.PrintDialog 
                    { 
                        PrintQueue = queue,
                        PrintTicket = 
                        { 
                            PageMediaSize = new PageMediaSize(264, 960),
                            PageOrientation = PageOrientation.Portrait 
                        }
                    };

                    // The job name is Print_ followed by the local time as month, day and
                    // four-digit year, an underscore, then 24-hour hours, minutes and seconds.
                    printDlg.PrintVisual(BuildVisualElement(), "Print_" + DateTime.Now.ToString("MMddyyyy_HHmmss"));
                    // PASSED here only means PrintVisual returned without throwing.
                    status = TestStatus.PASSED;
                    online = true;
                    result = "PRINT TEST SUCCESSFUL";
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An exception occurred while attempting to print");
            }

            device.Tests.ForEach(x =>
            {
                x.Result = result;
                device.UpdateTest(x, status, online);
            });

            device = PrinterTest;
            DeviceTests = tests;
            DisplayTests();
        }

        /// <summary>
        /// Opens and plays a fixed sound file on the application's MediaPlayer through the
        /// dispatcher, then marks every sound test PASSED. The test passes whenever these calls
        /// throw no exception, so whoever runs it has to listen for the sound itself.
        /// </summary>
        private void TestSound()
        {
            TestStatus status = TestStatus.FAILED;
            bool online = false;
            string result = string.Empty;
            var tests = DeviceTests;
            var device = tests.Where(x => x.DeviceType == null && x.DeviceName == "SOUND").FirstOrDefault();

            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => 
                {
                    ((App)App.Current).MediaPlayer.Open(new Uri("Sounds/TransactionCanceled.wav", UriKind.Relative));
                    ((App)App.Current).MediaPlayer.Play();
                });

                status = TestStatus.PASSED;
                online = true;
                result = "SOUND TEST SUCCESSFUL";
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An exception was thrown while attempting to play sound.");
            }

            device.Tests.ForEach(x =>
            {
                x.Result = result;
                device.UpdateTest(x, status, online);
            });

            device = SoundTest;
            DeviceTests = tests;
            DisplayTests();
        }

        /// <summary>
        /// Records results reported by the device test activity on the matching entries, then
        /// redraws. e.Results is an untyped sequence scanned by type: a bool is the pass flag, an
        /// int the bill value, a string the result text or door state, and a Dictionary&lt;int,
        /// string&gt; the temperature readings. When a type appears more than once the last one
        /// wins, and a null Results leaves every value at its default.
        /// </summary>
        private void DeviceTestsActivity_TestPerformed(object sender, DeviceTestResult e)
        {
            var testPassed = false;
            var testParam = default(int?);
            var result = string.Empty;
            Dictionary<int, string> temps = null;
            var tests = DeviceTests;

            if (e.Results != null)
            {
                foreach (var res in e.Results)
                {
                    if (res is bool)
                        testPassed = (bool)res;

                    if (res is int)
                        testParam = (int)res;

                    if (res is string)
                        result = (string)res;

                    if (res is Dictionary<int, string>)
                        temps = (Dictionary<int, string>)res;
                }
            }

            // Scanner, stripe reader and fingerprint results apply to every test of the matching
            // entry. Each is PASSED when the bool was true and FAILED otherwise, including when no
            // bool was sent, and the string becomes each test's Result.
            if (e.DeviceType == typeof(IBarcodeScanner) || e.DeviceType == typeof(IMagneticStripeReader) || e.DeviceType == typeof(IFingerprintScanner))
            {
                tests.Where(x => x.DeviceType == e.DeviceType).ToList().ForEach(x =>
                {
                    x.Tests.ForEach(y =>
                    {
                        y.Result = result;
                        x.UpdateTest(y, testPassed ? TestStatus.PASSED : TestStatus.FAILED);
                    });
                });

                // A fingerprint result ends the waiting state started by StartFPCapture by
                // restoring the scan label.
                if (e.DeviceType == typeof(IFingerprintScanner))
                {
                    fpButtonText = languageService.GetValue("SCAN_FINGERPRINT");
                }
            }
            // A bill result needs an int value, and the bill test whose parameter equals it is
            // marked PASSED. For example, a value of 20 gives the $20 test the Result $20.00
            // INSERTED. A value with no matching test changes nothing.
            if (e.DeviceType == typeof(IBillValidator) && testParam.HasValue)
            {
                // This check looks across all entries for any int parameter, which the bill and
                // sensor board tests both provide.
                if (tests.Any(x => x.Tests.Any(y => y.TestParameter != null && y.TestParameter is int)))
                {
                    tests.Where(x => x.DeviceType == e.DeviceType).ToList().ForEach(x =>
                    {
                        // The cast is unguarded, so it relies on every bill validator test
                        // carrying an int parameter, as CreateTests sets up.
                        x.Tests.Where(x1 => (int)x1.TestParameter == testParam).ToList().ForEach(x2 =>
                        {
                            x2.Result = $"${testParam}.00 INSERTED";
                            x.UpdateTest(x2, TestStatus.PASSED);
                        });
                    });
                }
            }
            // For the sensor board, a non-empty string is a door state compared with each test's
            // parameter as text. For example, OPENED passes the door opened test with the Result
            // DOOR OPENED. Every sensor board test has a non-null parameter, which the ToString
            // comparison relies on.
            if (e.DeviceType == typeof(ISensorBoard))
            {
                if (!string.IsNullOrEmpty(result))
                {
                    tests.Where(x => x.DeviceType == e.DeviceType).ToList().ForEach(x =>
                    {
                        x.Tests.Where(x1 => x1.TestParameter.ToString() == result).ToList().ForEach(x2 =>
                        {
                            x2.Result = $"DOOR {result}";
                            x.UpdateTest(x2, TestStatus.PASSED);
                        });
                    });
                }

                // Each temperature entry with a non-empty value passes the sensor test whose
                // number equals its key, with the reading as its Result. The is int filter keeps
                // the door tests, whose parameters are strings, out of this match.
                if (temps != null)
                {
                    tests.Where(x => x.DeviceType == e.DeviceType).ToList().ForEach(x =>
                    {
                        foreach (var temperature in temps)
                        {
                            if (!string.IsNullOrEmpty(temperature.Value))
                            {
                                x.Tests.Where(x1 => x1.TestParameter is int && (int)x1.TestParameter == temperature.Key).ToList().ForEach(x2 =>
                                {
                                    x2.Result = temperature.Value;
                                    x.UpdateTest(x2, TestStatus.PASSED);
                                });
                            }
                        }
                    });
                }
            }

            // The list is reassigned to raise change notification, then the redraw is sent through
            // the dispatcher. DisplayTests goes through the dispatcher again internally, and on
            // the UI thread both calls run directly.
            DeviceTests = tests;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                DisplayTests();
            });
        }

        /// <summary>
        /// Both navigation methods only send an AdministrativeMenuMessage naming the control to
        /// show. Whatever listens on the weak messenger performs the switch.
        /// </summary>
        private void GotoConfigurationMenu()
        {
            WeakReferenceMessenger.Default.Send(new AdministrativeMenuMessage { UserControlType = typeof(AdminConfigurationControl), Notification = "OpenConfigMenu" });
        }

        private void GotoAdministrativeMenu()
        {
            WeakReferenceMessenger.Default.Send(new AdministrativeMenuMessage { UserControlType = typeof(AdminMainMenuControl), Notification = "OpenAdminMainMenu" });
        }

        /// <summary>
        /// Runs the stored value account lookup with the shared transaction object and grades the
        /// test from the keys of the returned map. Each key overwrites the status, so the last
        /// entry decides: Pass gives PASSED, Timed Out gives INCOMPLETE, and anything else gives
        /// FAILED. An empty map leaves the status as it was, which is RUNNING when started from
        /// NetworkIndTests.
        /// </summary>
        private void HerculesTest(Test test)
        {
            var results = new Dictionary<string, string>();
            Heartland heartland = new Heartland(configurationService, creditHandlerService);
            results = heartland.StoredValueAccountDetailsNetwork(transactionDto);

            foreach (KeyValuePair<string, string> pair in results)
            {
                if (pair.Key == "Pass")
                {
                    test.Status = TestStatus.PASSED;
                }
                else if (pair.Key == "Timed Out")
                {
                    test.Status = TestStatus.INCOMPLETE;
                }
                else
                {
                    test.Status = TestStatus.FAILED;
                }
            }

            DisplayTests();
        }

        /// <summary>
        /// Pings a fixed endpoint through NetworkTester.Ping, and success passes the test. On
        /// failure the test is FAILED only if errorMessage holds an entry keyed by the same base
        /// address; otherwise it keeps its earlier status. errorMessage is cleared after the redraw
        /// so the next check starts from an empty map.
        /// </summary>
        private void LynxTest(Test test)
        {
            var baseAddress = "https://lynx.nayax.com/Operational/";
            var controllerAndAction = "v1/cards/12345/credit";

            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "",""}
            };

            if (NetworkTester.Ping(baseAddress, controllerAndAction, headers, errorMessage))
            {
                test.Status = TestStatus.PASSED;
            }
            else
            {
                foreach (KeyValuePair<string, string> pair in errorMessage)
                {
                    if (pair.Key == baseAddress)
                    {
                        test.Status = TestStatus.FAILED;
                    }
                }
            }

            DisplayTests();
            errorMessage.Clear();
        }


        /// <summary>
        /// Checks the configured payment credentials and grades the test by the keys of the
        /// returned map. The last key decides between PASSED, INCOMPLETE and FAILED, and an empty
        /// map leaves the status unchanged.
        /// </summary>
        private void HeartlandTest(Test test)
        {
            var results = new Dictionary<string, string>();
            Heartland heartland = new Heartland(configurationService, creditHandlerService);
            results = heartland.TestHeartlandCredentials();

            foreach (KeyValuePair<string, string> pair in results)
            {
                if (pair.Key == "Pass")
                {
                    test.Status = TestStatus.PASSED;
                }
                else if (pair.Key == "Timed Out")
                {
                    test.Status = TestStatus.INCOMPLETE;
                }
                else
                {
                    test.Status = TestStatus.FAILED;
                }
            }

            DisplayTests();
        }

        /// <summary>
        /// Uses the same ping and failure lookup as the other endpoint checks, with one extra
        /// branch on success. The test is INCOMPLETE when the httpClient field's Timeout exceeds
        /// 180 seconds and PASSED otherwise. At HttpClient's default timeout of 100 seconds, that
        /// branch gives PASSED.
        /// </summary>
        private void TeamViewerTest(Test test)
        {
            var baseAddress = "https://webapi.teamviewer.com/";
            var controllerAndAction = "api/v1/ping";

            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "",""}
            };

            if (NetworkTester.Ping(baseAddress, controllerAndAction, headers, errorMessage))
            {
                if (httpClient.Timeout > TimeSpan.FromSeconds(180))
                {
                    test.Status = TestStatus.INCOMPLETE;
                }
                else
                {
                    test.Status = TestStatus.PASSED;
                }
            }
            else
            {
                foreach (KeyValuePair<string, string> pair in errorMessage)
                {
                    if (pair.Key == baseAddress)
                    {
                        test.Status = TestStatus.FAILED;
                    }
                }
            }

            DisplayTests();
            errorMessage.Clear();
        }


        /// <summary>
        /// Pings the equipment API with an api-version header of 3.1. Grading and errorMessage
        /// handling follow the other endpoint checks.
        /// </summary>
        private void EquApiTest(Test test)
        {
            var baseAddress = "https://equipment-api.kioskvendor.example/";
            var controllerAndAction = "api/Ping";
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "api-version","3.1"}
            };

            if (NetworkTester.Ping(baseAddress, controllerAndAction, headers, errorMessage))
            {
                test.Status = TestStatus.PASSED;
            }
            else
            {
                foreach (KeyValuePair<string, string> pair in errorMessage)
                {
                    if (pair.Key == baseAddress)
                    {
                        test.Status = TestStatus.FAILED;
                    }
                }
            }

            DisplayTests();
            errorMessage.Clear();
        }

        /// <summary>
        /// Marks the test RUNNING and redraws before the blocking check so that status shows while
        /// the check runs, then dispatches on the description. The case strings must match the
        /// descriptions set in CreateTests exactly. An unmatched description leaves the test
        /// RUNNING.
        /// </summary>
        private void NetworkIndTests(Test test)
        {

            test.Status = TestStatus.RUNNING;
            DisplayTests();

            switch (test.Description)
            {
                case "Equipment-api.kioskvendor.example":
                    EquApiTest(test);
                    break;
                case "*.teamviewer.com":
                    TeamViewerTest(test);
                    break;
                case "*.heartlandportico.com":
                    HeartlandTest(test);
                    break;
                case "hercules.kioskoperator.example":
                    HerculesTest(test);
                    break;
                case "Lynx":
                    LynxTest(test);
                    break;
            }
        }

        /// <summary>
        /// Starts one background task per network test. The lock runs the tasks in whatever order
        /// they acquire it, which need not be list order. Their redraws reach the UI thread through
        /// DisplayTests' dispatcher call. FirstOrDefault gives null when there is no network entry,
        /// so the loop relies on the one CreateTests adds.
        /// </summary>
        private void TestAllNetwork()
        {

            var deviceTestNet = DeviceTests.Where(x => x.DeviceType == typeof(NetworkTest)).FirstOrDefault();
            foreach (var test in deviceTestNet.Tests)
            {
                // One test at a time: they share errorMessage
                Task.Factory.StartNew(() => { lock (errorMessage) { NetworkIndTests(test); } });
            }
        }

    }
}
