/*
 * Backs the administrator's main menu. Each button command does one of two things. Either it sends
 * a message on the default weak-reference messenger so a receiver can open or swap a view
 * (configuration, device tests, data usage, language, pending transactions, restart confirmation,
 * exit, out of service), or it starts an operating-system tool process. The constructor wires
 * every command and stamps the executing assembly's four-part version. Loaded fills all button
 * captions from the language service, so captions stay null until ViewLoadedCommand runs. The
 * remaining actions act directly: they reboot payment hardware chosen by runtime type, clear
 * repository content behind a processing dialog, or shut the application down.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Ui.Kiosk.View;

namespace Ui.Kiosk
{
    public class AdminMainMenuViewModel : ObservableObject
    {
        private string _versionNumber;
        private string _adminMenuText;
        private string _configText;
        private string _deviceTestText;
        private string _restartSystemText;
        private string _setOutOfServiceText;
        private string _fileExplorerText;
        private string _logoutText;
        private string _sqliteBrowserText;
        private string _eventViewerText;
        private string _controlPanelText;
        private string _taskManagerText;
        private string _exitMenuText;
        private string rebootTerminalText;
        private string _clearDBContentText;
        private string _dataUsageText;
        private string _closeApplicationText;
        public ICommand ConfigMenuCommand { get; private set; }
        public ICommand DeviceTestsMenuCommand { get; private set; }
        public ICommand RestartCommand { get; private set; }
        public ICommand SetOutOfServiceCommand { get; private set; }
        public ICommand DBBrowserCommand { get; private set; }
        public ICommand EventViewerCommand { get; private set; }
        public ICommand ControlPanelCommand { get; private set; }
        public ICommand TaskManagerCommand { get; private set; }
        public ICommand FileExplorerCommand { get; private set; }
        public ICommand CommandPromptCommand { get; private set; }
        public ICommand LogOutCommand { get; private set; }
        public ICommand ExitCommand { get; private set; }
        public ICommand RebootTerminal { get; private set; }
        public ICommand ClearDBContentCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand LanguageCommand { get; private set; }
        public ICommand DataUsageCommand { get; private set; }
        public ICommand TransactionCommand { get; private set; }
        public ICommand CloseApplicationCommand { get; private set; }

        public string VersionNumber
        {
            get => _versionNumber;
            set
            {
                _versionNumber = value;
                OnPropertyChanged(nameof(VersionNumber));
            }
        }
        public string AdminMenuText
        {
            get => _adminMenuText;
            set
            {
                _adminMenuText = value;
                OnPropertyChanged(nameof(AdminMenuText));
            }
        }
        public string ConfigText
        {
            get => _configText;
            set
            {
                _configText = value;
                OnPropertyChanged(nameof(ConfigText));
            }
        }
        public string DeviceTestText
        {
            get => _deviceTestText;
            set
            {
                _deviceTestText = value;
                OnPropertyChanged(nameof(DeviceTestText));
            }
        }
        public string RestartSystemText
        {
            get => _restartSystemText;
            set
            {
                _restartSystemText = value;
                OnPropertyChanged(nameof(RestartSystemText));
            }
        }
        public string SetOutOfServiceText
        {
            get => _setOutOfServiceText;
            set
            {
                _setOutOfServiceText = value;
                OnPropertyChanged(nameof(SetOutOfServiceText));
            }
        }
        public string FileExplorerText
        {
            get => _fileExplorerText;
            set
            {
                _fileExplorerText = value;
                OnPropertyChanged(nameof(FileExplorerText));
            }
        }
        public string LogoutText
        {
            get => _logoutText;
            set
            {
                _logoutText = value;
                OnPropertyChanged(nameof(LogoutText));
            }
        }
        public string SQLiteBrowserText
        {
            get => _sqliteBrowserText;
            set
            {
                _sqliteBrowserText = value;
                OnPropertyChanged(nameof(SQLiteBrowserText));
            }
        }
        public string EventViewerText
        {
            get => _eventViewerText;
            set
            {
                _eventViewerText = value;
                OnPropertyChanged(nameof(EventViewerText));
            }
        }
        public string ControlPanelText
        {
            get => _controlPanelText;
            set
            {
                _controlPanelText = value;
                OnPropertyChanged(nameof(ControlPanelText));
            }
        }
        public string TaskManagerText
        {
            get => _taskManagerText;
            set
            {
                _taskManagerText = value;
                OnPropertyChanged(nameof(TaskManagerText));
            }
        }
        public string ExitMenuText
        {
            get => _exitMenuText;
            set
            {
                _exitMenuText = value;
                OnPropertyChanged(nameof(ExitMenuText));
            }
        }
        public string RebootTerminalText
        {
            get => rebootTerminalText;
            set
            {
                rebootTerminalText = value;
                OnPropertyChanged(nameof(RebootTerminalText));
            }
        }
        public string ClearDBContentText
        {
            get => _clearDBContentText;
            set
            {
                _clearDBContentText = value;
                OnPropertyChanged(nameof(ClearDBContentText));
            }
        }
        public string DataUsageText
        {
            get => _dataUsageText;
            set
            {
                _dataUsageText = value;
                OnPropertyChanged(nameof(DataUsageText));
            }
        }
        public string CloseApplicationText
        {
            get => _closeApplicationText;
            set
            {
                _closeApplicationText = value;
                OnPropertyChanged(nameof(CloseApplicationText));
            }
        }

        private Logger logger = LogManager.GetCurrentClassLogger();

        private IDeviceService deviceService;
        private ILanguageService languageService;
        private ICreditHandlerService creditHandlerService;
        private IEquipmentRepository equipmentRepository;
        public AdminMainMenuViewModel(IDeviceService deviceService,
                                      ICreditHandlerService creditHandlerService,
                                      ILanguageService languageService,
                                      IEquipmentRepository equipmentRepository)
        {
            this.deviceService = deviceService;
            this.languageService = languageService;
            this.creditHandlerService = creditHandlerService;
            this.equipmentRepository = equipmentRepository;

            ConfigMenuCommand = new RelayCommand(OpenConfigMenu);
            DeviceTestsMenuCommand = new RelayCommand(OpenDeviceTestsMenu);
            RestartCommand = new RelayCommand(Restart);
            SetOutOfServiceCommand = new RelayCommand(SetOutOfService);
            DBBrowserCommand = new RelayCommand(DBBrowser);
            EventViewerCommand = new RelayCommand(EventViewer);
            ControlPanelCommand = new RelayCommand(ControlPanel);
            TaskManagerCommand = new RelayCommand(TaskManager);
            FileExplorerCommand = new RelayCommand(FileExplorer);
            CommandPromptCommand = new RelayCommand(CommandPrompt);
            LogOutCommand = new RelayCommand(LogOut);
            ExitCommand = new RelayCommand(Exit);
            RebootTerminal = new RelayCommand(TerminalReboot);
            ClearDBContentCommand = new RelayCommand(ClearDBContent);
            ViewLoadedCommand = new RelayCommand(Loaded);
            LanguageCommand = new RelayCommand(Language);
            TransactionCommand = new RelayCommand(PendingTransaction);
            DataUsageCommand = new RelayCommand(OpenDataUsage);
            CloseApplicationCommand = new RelayCommand(CloseApplication);

            System.Version app = Assembly.GetExecutingAssembly().GetName().Version;
            VersionNumber = string.Format($"Build: {app.Major}.{app.Minor}.{app.Build}.{app.Revision}");
        }

        private void Loaded()
        {
            AdminMenuText = languageService.GetValue("ADMINISTRATIVE_MENU");
            ConfigText = languageService.GetValue("CONFIGURATION");
            DeviceTestText = languageService.GetValue("DEVICE_TESTS");
            RestartSystemText = languageService.GetValue("RESTART_SYSTEM");
            SetOutOfServiceText = languageService.GetValue("SET_OUT_OF_SERVICE");
            FileExplorerText = languageService.GetValue("FILE_EXPLORER");
            LogoutText = languageService.GetValue("LOGOUT");
            SQLiteBrowserText = languageService.GetValue("SQLITE_DB_BROWSER");
            EventViewerText = languageService.GetValue("EVENT_VIEWER");
            ControlPanelText = languageService.GetValue("CONTROL_PANEL");
            TaskManagerText = languageService.GetValue("TASK_MANAGER");
            ExitMenuText = languageService.GetValue("EXIT_MENU");
            RebootTerminalText = languageService.GetValue("REBOOT_TERMINAL");
            // The key is looked up exactly as written, including its lowercase l.
            ClearDBContentText = languageService.GetValue("ClEAR_DB_CONTENT");
            DataUsageText = languageService.GetValue("DATAUSAGE");
            CloseApplicationText = languageService.GetValue("CLOSE_APP");
        }
        private void PendingTransaction()
        {
            // Unlike Restart and ClearDBContent, this dialog request carries no DialogTimeout.
            DialogWindowMessage dialogWindowMessage = new DialogWindowMessage()
            {
                UserControlType = typeof(PendingTransactionControl),
                Notification = "PendingTransactionControl"
            };
            WeakReferenceMessenger.Default.Send<DialogWindowMessage>(dialogWindowMessage);
        }
        private void Restart()
        {
            // The Name distinguishes this confirmation timeout from unnamed ones. Its 15000 is
            // shorter than the 20000 used for the login and processing dialogs.
            DialogTimeoutMessage dialogTimeout = new DialogTimeoutMessage()
            {
                Name = "ConfirmationTimeout",
                Timeout = 15000,
            };
            DialogWindowMessage dialogWindowMessage = new DialogWindowMessage()
            {
                UserControlType = typeof(RestartConfirmationControl),
                DialogTimeout = dialogTimeout,
                Notification = "ShowConfirmation"
            };
            WeakReferenceMessenger.Default.Send<DialogWindowMessage>(dialogWindowMessage);
        }
        private void SetOutOfService()
        {
            // Only broadcasts OutOfServiceMessage with the LogOut notification; what going out of
            // service involves is left to its receivers.
            OutOfServiceMessage outOfServiceMessage = new OutOfServiceMessage()
            {
                Notification = "LogOut"
            };
            WeakReferenceMessenger.Default.Send<OutOfServiceMessage>(outOfServiceMessage);
        }
        private void CommandPrompt()
        {
            // CreateNoWindow is false here, unlike the other launchers, so the console is allowed
            // its maximized window.
            ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd")
            {
                CreateNoWindow = false,
                WindowStyle = ProcessWindowStyle.Maximized,
            };
            using Process process = new Process();
            process.StartInfo = processStartInfo;
            // Disposing the Process object when the method returns releases only this handle; the
            // started program keeps running. The same holds for every launcher below.
            process.Start();
        }
        private void DBBrowser()
        {
            // The database argument is a relative path, so it resolves against this process's
            // current working directory. The quotes keep it a single argument.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(@"C:\Program Files\DB Browser for SQLite\DB Browser for SQLite.exe")
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Maximized,
                Arguments = "\"Database\\EquipmentDb.sqlite\""
            };
            using Process process = new Process();
            process.StartInfo = processStartInfo;
            process.Start();
        }
        private void EventViewer()
        {
            // The bare name "eventvwr", like "control" below, is resolved by the operating
            // system's executable search rather than by a full path.
            ProcessStartInfo processStartInfo = new ProcessStartInfo("eventvwr")
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Maximized,
            };
            using Process process = new Process();
            process.StartInfo = processStartInfo;
            process.Start();
        }
        private void ControlPanel()
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo("control")
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Maximized,
            };
            using Process process = new Process();
            process.StartInfo = processStartInfo;
            process.Start();
        }
        private void TaskManager()
        {
            // No WindowStyle is set, so task manager opens in its own default window state.
            ProcessStartInfo processStartInfo = new ProcessStartInfo("taskmgr.exe")
            {
                CreateNoWindow = true,
            };
            using Process process = new Process();
            process.StartInfo = processStartInfo;
            process.Start();
        }
        private void FileExplorer()
        {
            // The "..\" argument opens the parent of the current working directory, which need not
            // be the executable's folder.
            ProcessStartInfo processStartInfo = new ProcessStartInfo("explorer.exe")
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Maximized,
                Arguments = "..\\"
            };
            using Process process = new Process();
            process.StartInfo = processStartInfo;
            process.Start();
        }
        private void LogOut()
        {
            // The -l switch logs off the current user session, which ends this application along
            // with it.
            ProcessStartInfo processStartInfo = new ProcessStartInfo("shutdown.exe", "-l")
            {
                CreateNoWindow = true,
            };
            using Process process = new Process();
            process.StartInfo = processStartInfo;
            process.Start();
        }
        private void Exit()
        {
            // UserControlType is null because no new control is requested; the notification string
            // alone carries the intent.
            AdministrativeMenuMessage adminMenuMessage = new AdministrativeMenuMessage()
            {
                UserControlType = null,
                Notification = "ExitAdminMainMenu"
            };
            WeakReferenceMessenger.Default.Send<AdministrativeMenuMessage>(adminMenuMessage);
        }
        private void Language()
        {
            DialogWindowMessage dialogWindowMessage = new DialogWindowMessage()
            {
                UserControlType = typeof(LanguageControl),
                Notification = "LanguageControl"
            };
            WeakReferenceMessenger.Default.Send<DialogWindowMessage>(dialogWindowMessage);
        }
        private void TerminalReboot()
        {
            // Matches on the credit client's runtime type; only the two listed types get
            // RebootTerminal. Any other type, or null, matches no case, and with no default branch
            // nothing happens.
            switch (creditHandlerService.Client)
            {
                case CastlesPay cashlesspay:
                    cashlesspay.RebootTerminal();
                    break;
                case Swipe swipedevice:
                    swipedevice.RebootTerminal();
                    break;
            }

            // The stripe reader is checked separately, so one press can reboot both a payment
            // client and a reader. A null result or any other reader type matches no case.
            IMagneticStripeReader stripeDevice = deviceService.GetDevice<IMagneticStripeReader>();
            switch (stripeDevice)
            {
                case IngenicoUC285 stripedevice:
                    stripedevice.RebootTerminal();
                    break;
            }           
        }

        private void ClearDBContent()
        {
            // The shared DialogMessageViewModel comes from the application's service provider. Its
            // text is set before the dialog is requested, so DialogMessageControl shows the
            // processing text as soon as it binds.
            DialogMessageViewModel DialogMessage = App.Current.Services.GetService<DialogMessageViewModel>();
            DialogMessage.DialogMessage = languageService.GetValue("PROCESSING");

            // ClearContent completes on this thread before either dialog message below is sent.
            equipmentRepository.ClearContent();

            DialogTimeoutMessage dialogTimeout = new DialogTimeoutMessage()
            {
                Timeout = 20000,
            };
            DialogWindowMessage dialogWindowMessage = new DialogWindowMessage()
            {
                UserControlType = typeof(DialogMessageControl),
                DialogTimeout = dialogTimeout,
                Notification = "Processing"
            };
            WeakReferenceMessenger.Default.Send<DialogWindowMessage>(dialogWindowMessage);

            // Sent on the "CloseProcessing" token, so only recipients registered with that token
            // receive it, not the untokened receivers of the previous send. The empty message
            // carries no data; the token itself is the signal.
            DialogWindowMessage closeProcessingMessage = new DialogWindowMessage();
            WeakReferenceMessenger.Default.Send<DialogWindowMessage, string>(closeProcessingMessage, "CloseProcessing");
        }

        /// <summary>
        /// Formats hours, minutes and seconds plus ten-thousandths, all joined by colons;
        /// 14:05:09.123456 becomes "14:05:09:1234".
        /// </summary>
        public static string GetTimestamp(DateTime value)
        {
            return value.ToString("HH:mm:ss:ffff");
        }
        private void OpenConfigMenu()
        {
            GetTimestamp(DateTime.Now);
            AdministrativeMenuMessage adminMenuMessage = new AdministrativeMenuMessage()
            {
                UserControlType = typeof(AdminConfigurationControl),
                Notification = "OpenConfigMenu"
            };
            WeakReferenceMessenger.Default.Send<AdministrativeMenuMessage>(adminMenuMessage);
        }
        private void OpenDeviceTestsMenu()
        {
            AdministrativeMenuMessage adminMenuMessage = new AdministrativeMenuMessage()
            {
                UserControlType = typeof(AdminDeviceTestsControl),
                Notification = "OpenDeviceTestsMenu"
            };
            WeakReferenceMessenger.Default.Send<AdministrativeMenuMessage>(adminMenuMessage);
        }
        private void OpenDataUsage()
        {
            AdministrativeMenuMessage adminMenuMessage = new AdministrativeMenuMessage()
            {
                UserControlType = typeof(AdminDataUsage),
                Notification = "OpenOpenDataUsage"
            };
            WeakReferenceMessenger.Default.Send<AdministrativeMenuMessage>(adminMenuMessage);
        }

        private void CloseApplication()
        {
            // Deletes a fixed JSON file before shutting down; File.Delete treats a file that is
            // already absent as nothing to do.
            File.Delete("C:\\TALMEMEX\\Launcher\\AppData.json");
            // Shutdown ends the WPF application through its normal exit path rather than killing
            // the process outright.
            Application.Current.Shutdown();
        }
    }
}
