/*
 * Drives a keypad-style login dialog. Digit commands append to a private password buffer, and
 * every edit rebuilds MaskedPassword as one asterisk per character, so the view only ever binds
 * the mask. Login compares the buffer with one of two configured passwords, chosen by
 * OperatorMenuLogin. On a match it sends a navigation message through the default weak-reference
 * messenger; on a mismatch it records a UI failure message in the equipment repository. The view
 * must run ViewLoadedCommand first, which subscribes to DialogTimeoutMessage, fetches the
 * localized captions and empties the buffer; ViewUnloadedCommand undoes the subscription and
 * clears the entry state and the flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class AdminLogInViewModel : ObservableObject
    {
        /// <summary>
        /// Holds only asterisks, one per character of password; DisplayPasswordChars is the only
        /// method here that writes it apart from Unloaded.
        /// </summary>
        private string maskedPassword;
        /// <summary>
        /// The digits actually entered; no property exposes them, and Loaded, Unloaded and Clear
        /// reset them to empty.
        /// </summary>
        private string password;
        private string _clearText;
        private string _delShortText;
        private string _loginText;
        private string _cancelText;

        private ILanguageService languageService;
        private IConfigurationService configurationService;
        private IEquipmentRepository equipmentRepository;

        public ICommand LoginCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand EnterNumberCommand { get; private set; }
        public ICommand ClearCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public string MaskedPassword
        {
            get => maskedPassword;
            set
            {
                maskedPassword = value;
                OnPropertyChanged(nameof(MaskedPassword));
            }
        }
        public string ClearText
        {
            get => _clearText;
            set
            {
                _clearText = value;
                OnPropertyChanged(nameof(ClearText));
            }
        }
        public string DelShortText
        {
            get => _delShortText;
            set
            {
                _delShortText = value;
                OnPropertyChanged(nameof(DelShortText));
            }
        }
        public string LoginText
        {
            get => _loginText;
            set
            {
                _loginText = value;
                OnPropertyChanged(nameof(LoginText));
            }
        }
        public string CancelText
        {
            get => _cancelText;
            set
            {
                _cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }

        /// <summary>
        /// Selects which setting CheckPassword compares against and which message it sends. This
        /// class only ever resets it to false, on unload, so a true value lasts for one showing of
        /// the view.
        /// </summary>
        public bool OperatorMenuLogin { get; set; }

        public AdminLogInViewModel(ILanguageService languageService,
                                   IConfigurationService configurationService,
                                   IEquipmentRepository equipmentRepository)
        {
            this.languageService = languageService;
            this.configurationService = configurationService;
            this.equipmentRepository = equipmentRepository;

            LoginCommand = new RelayCommand(Login);         
            CancelCommand = new RelayCommand(Cancel);
            EnterNumberCommand = new RelayCommand<string>(EnterNumber);
            ClearCommand = new RelayCommand(Clear);
            DeleteCommand = new RelayCommand(Delete);
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
        }

        private void Loaded()
        {
            // The handler ignores the message contents and turns any timeout received while loaded
            // into a LoginTimeout dialog notification; Unloaded removes this registration.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => DialogueTimedOut(m));
            ClearText = languageService.GetValue("CLEAR");
            DelShortText = languageService.GetValue("DELETE_SHORT");
            LoginText = languageService.GetValue("LOGIN");
            CancelText = languageService.GetValue("CANCEL");
            password = string.Empty;
        }

        private void Unloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            password = string.Empty;
            MaskedPassword = string.Empty;
            OperatorMenuLogin = false;
        }
        private void Login()
        {
            CheckPassword();
        }

        private void Cancel()
        {
            // No entry state is cleared here; the buffer and mask are emptied when the view
            // unloads.
            DialogWindowMessage dialogWindowMessage = new DialogWindowMessage()
            {
                Notification = "Cancel"
            };     
            WeakReferenceMessenger.Default.Send<DialogWindowMessage>(dialogWindowMessage);
        }

        private void EnterNumber(string num)
        {
            // num is the keypad button's command parameter. For example, presses of "4", "8", "2"
            // give "482" and a mask of "***". A null parameter concatenates as empty and changes
            // nothing.
            password += num;
            DisplayPasswordChars();
        }
        private void Clear()
        {
            password = string.Empty;
            DisplayPasswordChars();
        }
        private void Delete()
        {
            // Drops the last character. A buffer of length 1 or 0 becomes empty, so Delete on an
            // empty entry never calls Remove with index -1.
            if (password.Length > 1)
            {
                password = password.Remove(password.Length - 1, 1);
            }
            else
            {
                password = string.Empty;
            }
            DisplayPasswordChars();
        }
        private void DisplayPasswordChars()
        {
            // Empties the mask, then appends one asterisk per character, raising PropertyChanged
            // each time. For "4821" the view sees "", "*", "**", "***" and finally "****".
            MaskedPassword = string.Empty;
            foreach (var ch in password)
            {
                MaskedPassword += "*";
            }
        }
        private void CheckPassword()
        {
            // Operator-menu logins are checked against the PASSWORD setting; all others are
            // checked against ADMINPASSWORD.
            if (OperatorMenuLogin == true)
            {
                if (password == configurationService.GetValue(SettingNames.PASSWORD))
                {
                    OperatorMenuMessage operatorMenuMessage = new OperatorMenuMessage()
                    {
                        Notification = "GotoOpMenu"
                    };
                    WeakReferenceMessenger.Default.Send<OperatorMenuMessage>(operatorMenuMessage);
                }
                else
                {
                    // A failed attempt only logs a UI message. The buffer is kept, so further
                    // digits append to the rejected entry until Clear, Delete or unload.
                    equipmentRepository.AddMessage(MessageTypes.Ui, null, "OperatorMenuLoginFailure");
                }
            }
            else
            {
                if (password == configurationService.GetValue(SettingNames.ADMINPASSWORD))
                {
                    // The out-of-service lock setting is saved as "false" before the menu message
                    // is sent, so it is already off when receivers handle GotoMainMenu.
                    configurationService.SaveToDB(SettingNames.OUTOFSERVICELOCKENABLED, "false");
                    AdministrativeMenuMessage adminMenuMessage = new AdministrativeMenuMessage()
                    {
                        UserControlType = typeof(AdminMainMenuControl),
                        Notification = "GotoMainMenu"
                    };             
                    WeakReferenceMessenger.Default.Send<AdministrativeMenuMessage>(adminMenuMessage);
                }
                else
                {
                    equipmentRepository.AddMessage(MessageTypes.Ui, null, "AdminMenuLoginFailure");
                }
            }
        }

        /// <summary>
        /// Wraps the send in Dispatcher.Invoke so receivers run on the UI thread, whatever thread
        /// delivered the timeout; msg itself is not read.
        /// </summary>
        private void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                DialogWindowMessage dialogWindowMessage = new DialogWindowMessage()
                {
                    UserControlType = null,
                    Notification = "LoginTimeout"
                };
                WeakReferenceMessenger.Default.Send<DialogWindowMessage>(dialogWindowMessage);
            });
        }
    }
}
