/*
 * Drives the entry screen for managing a stored-value account. On load it takes the session's
 * stored-value activity, starts a terminal session on it and fills localized texts. VeCashCard and
 * Demo clients get a register button unless a registration was just requested; other clients get a
 * different prompt and no register button. Register closes the current dialog, sets
 * isNewAccountRegister and reopens this same control, so the next load shows the registration
 * prompt once and clears the flag. Login opens the login control, and Cancel completes the
 * activity with the session and closes stored-value management.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class StoredValueManageUserInputViewModel : ObservableObject
    {
        private string scanFPMessage;
        private Visibility scanFpVisibility;
        private Visibility registerButtonVisibility;
        private string _cancelText;
        private string _registerText;
        private string haveAnAccountText;
        private string loginButtonText;

        #region Commands

        public ICommand CancelCommand { get; private set; }
        public ICommand ScanFPCommand { get; private set; }
        public ICommand LoginCommand { get; private set; }
        public ICommand RegisterCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        #endregion Commands

        #region properties

        public string ScanFPMessage
        {
            get { return scanFPMessage; }
            set
            {
                scanFPMessage = value;
                OnPropertyChanged(nameof(ScanFPMessage));
            }
        }

        public Visibility ScanFpVisibility
        {
            get { return scanFpVisibility; }
            set
            {
                scanFpVisibility = value;
                OnPropertyChanged(nameof(ScanFpVisibility));
            }
        }

        public Visibility RegisterButtonVisibility
        {
            get { return registerButtonVisibility; }
            set
            {
                registerButtonVisibility = value;
                OnPropertyChanged(nameof(RegisterButtonVisibility));
            }
        }

        /// <summary>
        /// Gets or sets the cancel resource.
        /// </summary>
        public string CancelText
        {
            get
            {
                return _cancelText;
            }

            set
            {
                _cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }

        /// <summary>
        /// Gets or sets the register resource.
        /// </summary>
        public string RegisterText
        {
            get
            {
                return _registerText;
            }

            set
            {
                _registerText = value;
                OnPropertyChanged(nameof(RegisterText));
            }
        }

        /// <summary>
        /// Gets or sets the have an account resource.
        /// </summary>
        public string HaveAnAccountText
        {
            get
            {
                return haveAnAccountText;
            }

            set
            {
                haveAnAccountText = value;
                OnPropertyChanged(nameof(HaveAnAccountText));
            }
        }
        public string LoginButtonText
        {
            get
            {
                return loginButtonText;
            }

            set
            {
                loginButtonText = value;
                OnPropertyChanged(nameof(LoginButtonText));
            }
        }

        #endregion properties

        /// <summary>
        /// Set by Register and consumed by the next ViewLoaded, which clears it, so the
        /// registration prompt appears for exactly one load. Because it is public, other code can
        /// set it too.
        /// </summary>
        public bool isNewAccountRegister; //flag to check if the user is Registering

        private ISessionService sessionService;
        private ILanguageService languageService;
        private IStoredValueActivity storedValueActivity;
        private IDeviceService deviceService;
        private ICreditHandlerService creditHandlerService;

        public StoredValueManageUserInputViewModel(ISessionService sessionService, IDeviceService deviceService, ICreditHandlerService creditHandlerService, ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            this.deviceService = deviceService;
            this.creditHandlerService = creditHandlerService;
            this.languageService = lngSvc;

            CancelCommand = new RelayCommand(Cancel);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            RegisterCommand = new RelayCommand(Register);
            LoginCommand = new RelayCommand(Login);
            isNewAccountRegister = false;
        }

        /// <summary>
        /// Runs on every load, including the reload that Register triggers, and fetches the
        /// session's stored-value activity afresh each time.
        /// </summary>
        private void ViewLoaded()
        {
            storedValueActivity = sessionService.GetActivity<IStoredValueActivity>(true);
            CancelText = languageService.GetValue("CANCEL");
            RegisterText = languageService.GetValue("REGISTER_NEW_ACCOUNT");
            LoginButtonText = languageService.GetValue("LOGIN_HERE");

            // A terminal session is started on the activity at each load, before the client type
            // is checked.
            storedValueActivity.NayaxTerminal_StartSession();
            HaveAnAccountText = languageService.GetValue("HAVE_ACCOUNT");

            // VeCashCard and Demo clients share the same prompts and register button; any other
            // client gets a plain prompt and never a register button.
            if (creditHandlerService.Client is VeCashCard || creditHandlerService.Client is Demo)
            {
                if (isNewAccountRegister)
                {
                    // Example: Register sets the flag and the control reloads. This branch then
                    // clears the flag, hides the button and uses the VECASHCARD2 prompt; the next
                    // ordinary load sees false and shows the button again.
                    isNewAccountRegister = false;
                    RegisterButtonVisibility = Visibility.Hidden;
                    // Placeholder {0} receives the stored-value name and {1} a line break from
                    // Environment.NewLine.
                    ScanFPMessage = string.Format(languageService.GetValue("STORED_VALUE_MANAGE_USER_VECASHCARD2"), creditHandlerService.GetStoredValueName(), Environment.NewLine);
                }
                else
                {
                    RegisterButtonVisibility = Visibility.Visible;
                    ScanFPMessage = string.Format(languageService.GetValue("STORED_VALUE_MANAGE_USER_VECASHCARD"), creditHandlerService.GetStoredValueName(), Environment.NewLine);
                }
            }
            else
            {
                ScanFPMessage = string.Format(languageService.GetValue("STORED_VALUE_MANAGE_USER"), creditHandlerService.GetStoredValueName(), Environment.NewLine);
                RegisterButtonVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only clears the prompt; the flag, the activity and the other texts stay as they are
        /// until the next load.
        /// </summary>
        private void ViewUnloaded()
        {
            ScanFPMessage = string.Empty;
        }

        /// <summary>
        /// Closes the current dialog, sets the flag, then asks for this same control again so its
        /// next load shows the registration prompt. Unlike Cancel, it does not complete the
        /// stored-value activity with the session.
        /// </summary>
        private void Register()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { UserControlType = null, DialogTimeout = null, Notification = "CancelStoredValueManagement" });
            isNewAccountRegister = true;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(StoredValueManageUserInputControl),
                Notification = "UserAccount"
            });
        }

        /// <summary>
        /// Opens the login control with the same UserAccount notification that Register uses,
        /// without first sending a close message.
        /// </summary>
        private void Login()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(LogInAccountControl),
                Notification = "UserAccount"
            });
        }

        /// <summary>
        /// Completes the activity obtained at load, so it requires an earlier ViewLoaded, then
        /// closes stored-value management.
        /// </summary>
        private void Cancel()
        {
            sessionService.Complete(storedValueActivity);
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { UserControlType = null, DialogTimeout = null, Notification = "CancelStoredValueManagement" });
        }
    }
}
