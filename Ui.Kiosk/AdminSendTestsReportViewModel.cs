/*
 * Shows kiosk device test results on an admin screen and emails them as plain text. When the view
 * loads, ViewLoaded fills the header labels from configuration, the device service and language
 * strings. CreateReport then turns DeviceTests into a three-column WPF Grid that the view shows
 * through TestReport. SendReport builds the same results as text, reusing the header labels, and
 * queues an email through the equipment repository; Cancel clears the address and closes the
 * dialog. Each outcome that involves the host window is reported by sending a DialogWindowMessage
 * through the default weak-reference messenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Device;
using Service.Language;
using Service.Middleware;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Common;

namespace Ui.Kiosk
{
    /// <summary>
    ///  This is the AdminSendTestsReport View Model class used with the AdminSendTestsReportControl.xaml view.  This class handles sending test results using an email.
    /// </summary>
    public class AdminSendTestsReportViewModel : ObservableObject
    {
        private readonly Service.Configuration.IConfigurationService kioskConfig;
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly ILanguageService languageService;
        private readonly IConfigurationService configurationService;
        private readonly IMiddlewareService middlewareService;
        private readonly IDeviceService deviceService;
        private IEquipmentRepository equipmentRepository;

        /* Kiosk Test report specific */
        private List<DeviceTest> _deviceTests;
        string _kioskName;
        string _macAddress;
        string _tvid;
        Grid _testReport;
        /// <summary>
        /// Raw configured kiosk name, read in ViewLoaded. It goes into the email subject, while
        /// KioskName holds the same name behind a display prefix, so SendReport needs ViewLoaded to
        /// have run first.
        /// </summary>
        private string name;


        public ICommand SendReportCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public ICommand ViewLoadedCommand { get; private set; }

        public ICommand ViewUnloadedCommand { get; private set; }

        public EmailAddressAttribute EmailValidator { get; set; }

        /// <summary>
        /// Filled by code outside this class. CreateReport reads it only from ViewLoaded, so a
        /// value set after the view loads raises a change notification but does not rebuild
        /// TestReport.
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

        public string KioskName
        {
            get
            {
                return _kioskName;
            }
            set
            {
                _kioskName = value;
                OnPropertyChanged("KioskName");
            }
        }

        public string MacAddress
        {
            get
            {
                return _macAddress;
            }
            set
            {
                _macAddress = value;
                OnPropertyChanged("MacAddress");
            }
        }

        public string TVID
        {
            get
            {
                return _tvid;
            }
            set
            {
                _tvid = value;
                OnPropertyChanged("TVID");
            }
        }

        /// <summary>
        /// A Grid built in code for the view to host; each CreateReport call replaces it with a new
        /// instance instead of editing the old one.
        /// </summary>
        public Grid TestReport
        {
            get
            {
                return _testReport;
            }
            set
            {
                _testReport = value;
                OnPropertyChanged("TestReport");
            }
        }

        private string emailAddress;
        /// <summary>
        /// Bound to the address entry; SendReport validates it, and both Cancel and a successful
        /// send reset it to an empty string.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return this.emailAddress;
            }
            set
            {
                this.emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        private string _emailAddressText;
        public string EmailAddressText
        {
            get
            {
                return _emailAddressText;
            }
            set
            {
                _emailAddressText = value;
                OnPropertyChanged("EmailAddressText");
            }
        }

        private string _sendReportText;
        public string SendReportText
        {
            get
            {
                return _sendReportText;
            }
            set
            {
                _sendReportText = value;
                OnPropertyChanged("SendReportText");
            }
        }
        private string _cancelText;
        public string CancelText
        {
            get
            {
                return _cancelText;
            }
            set
            {
                _cancelText = value;
                OnPropertyChanged("CancelText");
            }
        }

        /// <summary>
        /// Each command wraps a private method, so the view triggers loading, sending and
        /// cancelling purely through bindings.
        /// </summary>
        public AdminSendTestsReportViewModel(IMiddlewareService middlewareService, IDeviceService deviceService, ILanguageService languageService, IConfigurationService configurationService, IEquipmentRepository equipmentRepository)
        {
            this.middlewareService = middlewareService;
            this.deviceService = deviceService;
            this.languageService = languageService;
            this.configurationService = configurationService;
            this.equipmentRepository = equipmentRepository;
            SendReportCommand = new RelayCommand(SendReport);
            CancelCommand = new RelayCommand(Cancel);
            EmailValidator = new EmailAddressAttribute();
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        /// <summary>
        /// Builds the header labels before CreateReport runs, so the on-screen grid and the later
        /// email text share the same prefixed strings.
        /// </summary>
        private void ViewLoaded()
        {
            this.name = Convert.ToString(this.configurationService.GetValue(SettingNames.NAME));

            this.KioskName = $"DEVICE TESTS FOR: {this.name}";
           
            var teamViewerId = this.deviceService.GetTeamViewerId();
            // A zero id is treated as no TeamViewer install; for example, a result of 0 shows
            // "TEAMVIEWER ID: Not Installed".
            if (teamViewerId == 0)
            {
                this.TVID = $"TEAMVIEWER ID: Not Installed";
            }
            else
            {
                // The "#" custom format writes the id as plain digits with no group separators.
                this.TVID = $"TEAMVIEWER ID: {teamViewerId.ToString("#")}";
            }
            this.MacAddress = $"MAC ADDRESS: {SerialNumber.GetMacAddress()}";
            EmailAddressText = languageService.GetValue("ENTER_EMAIL");
            SendReportText = languageService.GetValue("SEND_REPORT");
            CancelText = languageService.GetValue("CANCEL");
            CreateReport();
        }

        private void ViewUnloaded()
        {
   
        }
        
        /// <summary>
        /// Lays out one block per DeviceTest. Each block has a device name row spanning the first
        /// two columns; if the device has tests, a bordered TEST/RESULT/REQUIRED header row and one
        /// bordered row per test follow; a spacer row ends it. For a device with two tests the
        /// block uses row 0 for the name, row 1 for the header, rows 2 and 3 for the tests and row
        /// 4 for the spacer, leaving currentRow at 5 for the next device.
        /// </summary>
        private void CreateReport()
        {
            // With no tests assigned nothing is built, and TestReport keeps its previous value,
            // which may be null.
            if (DeviceTests != null)
            {
                var currentRow = 0;

                var testFontSize = 14;
                // The "Black" resource must be a SolidColorBrush; otherwise the as cast yields
                // null and the borders get no brush.
                SolidColorBrush blackBrush = App.Current.FindResource("Black") as SolidColorBrush;
                // One shared style sets wrapping and a font size of 14 on every text cell.
                var keyStyle = new Style() { TargetType = typeof(TextBlock) };
                keyStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                keyStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, (double)testFontSize));

                TestReport = new Grid();

                TestReport.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                TestReport.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                TestReport.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // currentRow tracks the next free grid row. It is post-incremented on the last
                // cell placed in each row, so every cell in that row shares the value from before
                // the increment.
                foreach (DeviceTest test in DeviceTests)
                {
                    TestReport.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    var tb = new TextBlock() { Text = $"DEVICE: {test.DeviceName}", Style = keyStyle };
                    Grid.SetRow(tb, currentRow++);
                    Grid.SetColumnSpan(tb, 2);
                    TestReport.Children.Add(tb);

                    // A device with an empty Tests list gets only its name row and the spacer,
                    // with no header.
                    if (test.Tests.Any())
                    {
                        //Setup header row
                        for (int i = 0; i < 3; i++)     // want horizontal borders from left to right
                        {
                            // Borders are added to Children before the row's text, so the text is
                            // drawn on top of them; one border per column gives a boxed row across
                            // the full width.
                            var b = new Border { BorderBrush = blackBrush, BorderThickness = new Thickness(1) };
                            Grid.SetRow(b, currentRow);
                            Grid.SetColumn(b, i);
                            TestReport.Children.Add(b);
                        }

                        TestReport.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        tb = new TextBlock() { Text = "TEST", Style = keyStyle };
                        Grid.SetRow(tb, currentRow);
                        TestReport.Children.Add(tb);

                        TestReport.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        tb = new TextBlock() { Text = "RESULT", Style = keyStyle };
                        Grid.SetRow(tb, currentRow);
                        Grid.SetColumn(tb, 1);
                        TestReport.Children.Add(tb);

                        TestReport.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        tb = new TextBlock() { Text = "REQUIRED", Style = keyStyle };
                        Grid.SetRow(tb, currentRow++);
                        Grid.SetColumn(tb, 2);
                        TestReport.Children.Add(tb);

                        // Display Diagnostics
                        foreach (var r in test.Tests)
                        {
                            for (int i = 0; i < 3; i++)     // want horizontal borders from left to right
                            {
                                var b = new Border { BorderBrush = blackBrush, BorderThickness = new Thickness(1) };
                                Grid.SetRow(b, currentRow);
                                Grid.SetColumn(b, i);
                                TestReport.Children.Add(b);
                            }

                            TestReport.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            tb = new TextBlock() { Text = r.Description, Style = keyStyle };
                            Grid.SetRow(tb, currentRow);
                            TestReport.Children.Add(tb);

                            // Shows the test's own Result text when it is present, otherwise the
                            // name of its Status value.
                            tb = new TextBlock() { Text = (string.IsNullOrEmpty(r.Result)) ? r.Status.ToString() : r.Result, Style = keyStyle };
                            Grid.SetRow(tb, currentRow);
                            Grid.SetColumn(tb, 1);
                            TestReport.Children.Add(tb);

                            // Only a status of OPTIONAL is shown as not required; every other
                            // status reads YES.
                            tb = new TextBlock() { Text = (r.Status == TestStatus.OPTIONAL) ? "NO" : "YES", Style = keyStyle };
                            Grid.SetRow(tb, currentRow++);
                            Grid.SetColumn(tb, 2);
                            TestReport.Children.Add(tb);
                        }
                    }

                    // The spacer TextBlock has a fixed height of 10 and separates one device block
                    // from the next.
                    TestReport.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    tb = new TextBlock() { Height = 10 };
                    Grid.SetRow(tb, currentRow);
                    TestReport.Children.Add(tb);
                    currentRow++;
                }
            }
        }


        /// <summary>
        /// Has three outcomes. An invalid or blank address shows the validation-failed dialog.
        /// Missing DeviceTests only logs a warning and shows no dialog. Otherwise the report is
        /// queued and the success dialog is shown.
        /// </summary>
        private void SendReport()
        {
            // EmailAddressAttribute.IsValid returns true for a null value, so the empty check is
            // what rejects an address that was never entered.
            if (EmailValidator.IsValid(EmailAddress) && !string.IsNullOrEmpty(EmailAddress))
            {

                if (DeviceTests != null)
                {
                    var reportBody = string.Empty;

                    try
                    {
                        // Create the display string to be sent as the report body
                        var sb = new StringBuilder();

                        // The body starts with the same prefixed header labels shown on screen,
                        // followed by a blank line. Each test then adds one line of the form
                        // "TEST: <description>, RESULT: <result>, REQUIRED: YES", and a blank line
                        // follows each device.
                        sb.AppendLine(this.KioskName);
                        sb.AppendLine(this.MacAddress);
                        sb.AppendLine(this.TVID);
                        sb.AppendLine();

                        foreach (var d in DeviceTests)
                        {
                             sb.AppendLine($"DEVICE: {d.DeviceName}");
                             foreach(var t in d.Tests)
                            {
                                var required = (t.Status == TestStatus.OPTIONAL) ? "NO" : "YES";
                                var result = (string.IsNullOrEmpty(t.Result)) ? t.Status.ToString() : t.Result;
                                sb.AppendLine($"TEST: {t.Description}, RESULT: {result}, REQUIRED: {required}");
                            }
                            sb.AppendLine();
                        }

                        reportBody = sb.ToString();
                        
                        // The message goes to the repository with the subject "Device Test Report
                        // for Kiosk " plus the raw name. The success dialog is sent only after
                        // this call returns without throwing.
                        equipmentRepository.AddMessage(MessageTypes.Email, EmailAddress, $"Device Test Report for Kiosk {name}", reportBody, null, "");
                        WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                        {
                            UserControlType = typeof(ReceiptEmailSentSuccessfullyControl),
                            DialogTimeout = new DialogTimeoutMessage { Name = "EmailSent", Timeout = 2000 },
                            Notification = "EmailSent"
                        });

                        // The address is cleared only on success; after an exception it stays in
                        // the field and no dialog is sent.
                        EmailAddress = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "There was an exception while attempting to generate a test report");
                    }
                }
                else
                {
                    logger.Warn("No device tests were available for reporting");
                    return;
                }
            }
            else
            {
                // The validation view model is taken from the service container and given this
                // control's type and the rejected address before the message is sent, so the
                // failure dialog has both when it appears.
                var validationView = App.Current.Services.GetService<ReceiptEmailValidationFailedViewModel>();
                validationView.ReturnType = typeof(AdminSendTestsReportControl);
                validationView.Email = EmailAddress;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(ReceiptEmailValidationFailedControl),
                    DialogTimeout = new DialogTimeoutMessage { Name = "EmailValidationFail", Timeout = 3000 },
                    Notification = "EmailValidationFailed"
                });
            }
        }

        /// <summary>
        /// Clears the entered address and tells the host window, through the CloseSendReport
        /// notification, to close the dialog with no control to show in its place.
        /// </summary>
        private void Cancel()
        {
            EmailAddress = string.Empty;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = null,
                Notification = "CloseSendReport"
            });
        }
    }
}
