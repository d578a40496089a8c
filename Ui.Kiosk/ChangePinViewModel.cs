/*
 * Collects a new PIN on the kiosk's change-PIN screen and submits it for the account held in
 * AccountName. Loaded subscribes to the stored-value activity's registration events and to
 * keyboard messages, and Unloaded removes both, so the two must alternate. Keyboard messages bring
 * both the typed digits and a masked form, and PinVisible swaps the shown text between them.
 * Register checks the shown text but sends the real digits. The success or failure event then
 * opens a follow-up dialog through the messenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using System;
using System.ComponentModel.DataAnnotations;
using System.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class ChangePinViewModel : ObservableObject
    {
        private Service.Language.ILanguageService languageService;
        private Service.Device.IDeviceService deviceService;
        private Service.Configuration.IConfigurationService configurationService;
        /// <summary>
        /// Taken from the session in Loaded and null until then, so Unloaded and Register depend on
        /// Loaded having run first.
        /// </summary>
        private IStoredValueActivity storedValueActivity;
        private Service.Session.ISessionService sessionService;
        private Service.CreditHandler.ICreditHandlerService creditHandlerService;
        /// <summary>
        /// Public instance properties of this class, reflected once in the constructor so
        /// TextBoxNameUpdate can match a keyboard target name on each message without reflecting
        /// again.
        /// </summary>
        private PropertyInfo[] propertyInfos;

        /// <summary>
        /// Account id sent with the new PIN; nothing in this class assigns it, so it must be set
        /// from outside before Register.
        /// </summary>
        public string AccountName;
        /// <summary>
        /// Last keyboard message that carried a masked entry; set only in that case, and PinVisible
        /// copies its fields when masking again.
        /// </summary>
        private KeyboardWindowMessage CopyforPin;
        private PhoneAttribute phoneNumberValidator;
        private EmailAddressAttribute emailValidator;

        #region Commands
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand RegisterCommand { get; private set; }
        public ICommand PinVisibleCommand { get; private set; }
        private string changePinDescriptionText { get; set; }
        public string ChangePinDescriptionText
        {
            get
            {
                return changePinDescriptionText;
            }
            set
            {
                changePinDescriptionText = value;
                OnPropertyChanged("ChangePinDescriptionText");
            }
        }

        private string newRegisterPin { get; set; }
        public string NewRegisterPin
        {
            get
            {
                return newRegisterPin;
            }
            set
            {
                newRegisterPin = value;
                OnPropertyChanged("NewRegisterPin");
            }
        }
        private string cancelText { get; set; }
        public string CancelText
        {
            get
            {
                return cancelText;
            }
            set
            {
                cancelText = value;
                OnPropertyChanged("CancelText");
            }
        }
        private string pinDescriptionText { get; set; }
        public string PinDescriptionText
        {
            get
            {
                return pinDescriptionText;
            }
            set
            {
                pinDescriptionText = value;
                OnPropertyChanged("PinDescriptionText");
            }
        }
        private string registerText { get; set; }
        public string RegisterText
        {
            get
            {
                return registerText;
            }
            set
            {
                registerText = value;
                OnPropertyChanged("RegisterText");
            }
        }
        private string pinText { get; set; }
        public string PinText
        {
            get
            {
                return pinText;
            }
            set
            {
                pinText = value;
                OnPropertyChanged("PinText");
            }
        }
        
        private string eyeIcon { get; set; }
        public string EyeIcon
        {
            get
            {
                return eyeIcon;
            }
            set
            {
                eyeIcon = value;
                OnPropertyChanged("EyeIcon");
            }
        }
        private string pinErrorText { get; set; }
        public string PinErrorText
        {
            get
            {
                return pinErrorText;
            }
            set
            {
                pinErrorText = value;
                OnPropertyChanged("PinErrorText");
            }
        }
        private Visibility pinErrorTextVisibility { get; set; }
        public Visibility PinErrorTextVisibility
        {
            get
            {
                return pinErrorTextVisibility;
            }
            set
            {
                pinErrorTextVisibility = value;
                OnPropertyChanged("PinErrorTextVisibility");
            }
        }
        #endregion
        /// <summary>
        /// Name of the property a keyboard message targets, rewritten by TextBoxNameUpdate to the
        /// property's exact casing.
        /// </summary>
        private string SelectedTextBox = string.Empty;
        /// <summary>
        /// Masked text from the last password message; PinVisible compares NewRegisterPin with it
        /// to tell which form is shown.
        /// </summary>
        private string HideEntryForPasswords = string.Empty;
        /// <summary>
        /// Real digits from the last password message; this, not the shown text, is what Register
        /// sends as the PIN.
        /// </summary>
        public string NumberEntryForPasswords = string.Empty;
        private string SelectedTextBoxText = string.Empty;
        #region Constructor
        /// <summary>
        /// Language texts are read only here, once per instance, while keyboard and activity wiring
        /// waits for Loaded.
        /// </summary>
        public ChangePinViewModel(Service.Session.ISessionService sessionService, ILanguageService languageService, Service.Device.IDeviceService deviceService, Service.CreditHandler.ICreditHandlerService creditHandlerService)
        {
            this.deviceService = deviceService;
            this.languageService = languageService;
            this.sessionService = sessionService;
            this.creditHandlerService = creditHandlerService;
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            CancelCommand = new RelayCommand(Cancel);
            RegisterCommand = new RelayCommand(Register);
            PinVisibleCommand = new RelayCommand(PinVisible);
            LanguageLoads();
            propertyInfos = typeof(ChangePinViewModel).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            phoneNumberValidator = new PhoneAttribute();
            emailValidator = new EmailAddressAttribute();
        }
        #endregion
        #region Methods
        private void Loaded()
        {
            storedValueActivity = sessionService.GetActivity<IStoredValueActivity>(true);
            storedValueActivity.RegistrationSuccess += StoredValueActivity_RegistrationSuccess;
            storedValueActivity.RegistrationFailure += StoredValueActivity_RegistrationFailure;
            // Every keyboard message reaches KeyboardMessage until Unloaded unregisters; the
            // toolkit's Register throws if this recipient is already registered for the type,
            // which is another reason Loaded and Unloaded must alternate.
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
            {
                KeyboardMessage(m);
            });
            // Presets the shared keyboard view model so the next keyboard opened targets
            // NewRegisterPin with password input and starts from an empty box.
            var model = App.Current.Services.GetService<KeyboardViewModel>();
            model.KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage();
            model.KeyboardWindowMessageForOpeningKeyboard.InputScope = "Password";
            model.KeyboardWindowMessageForOpeningKeyboard.TextBoxName = "NewRegisterPin";
            model.isEmptyTextboxAsDefault = true;

            // Clearing both the shown and real entries makes each visit start without a PIN, with
            // the masked-eye icon and no error shown.
            NewRegisterPin = string.Empty;
            NumberEntryForPasswords = string.Empty;
            EyeIcon = "/Ui.Kiosk;component/Images/hideEyeIcon.png";
            PinErrorTextVisibility = Visibility.Collapsed;



        }
        private void Unloaded()
        {
            storedValueActivity.RegistrationSuccess -= StoredValueActivity_RegistrationSuccess;
            storedValueActivity.RegistrationFailure -= StoredValueActivity_RegistrationFailure;
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
        }
        /// <summary>
        /// set up language item
        /// </summary>
        private void LanguageLoads()
        {
            // Each key is looked up in the current language; the PIN error texts set in Register
            // are not taken from here.
            CancelText = languageService.GetValue("CANCEL");
            ChangePinDescriptionText = languageService.GetValue("CHANGE_PIN_DESCRIPTION");
            RegisterText = languageService.GetValue("PIN_UPDATE");
            PinText = languageService.GetValue("PIN_FOR_ACCOUNT");
            PinDescriptionText = languageService.GetValue("PIN_DESCRIPTION");
        }
        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            // TextBoxName may differ in case from the property, and GetProperty is case-sensitive,
            // so the name is normalized first.
            SelectedTextBox = m.TextBoxName;
            TextBoxNameUpdate();
            // Messages with isKeyboardOpen false only update SelectedTextBox.
            if (m.isKeyboardOpen)
            {
                SelectedTextBoxText = m.AllUserEntry;
                PropertyInfo propertyInfo = typeof(ChangePinViewModel).GetProperty(SelectedTextBox);
                // A non-empty masked entry marks a password field. The masked text is shown, the
                // real digits are kept for Register and PinVisible, and the message is saved in
                // CopyforPin.
                if (!String.IsNullOrEmpty(m.HideEntryForPasswords))
                {
                    CopyforPin = m;
                    HideEntryForPasswords = m.HideEntryForPasswords;
                    NumberEntryForPasswords = m.AllUserEntry;
                    // The value goes to the ChangePinViewModel resolved from the app's service
                    // container, through the property found above.
                    propertyInfo.SetValue(App.Current.Services.GetService<ChangePinViewModel>(), HideEntryForPasswords);
                }
                else
                {
                    // Fields without a masked form show the entry exactly as typed.
                    propertyInfo.SetValue(App.Current.Services.GetService<ChangePinViewModel>(), SelectedTextBoxText);
                }

            }
        }
        private void TextBoxNameUpdate()
        {

            foreach (var propertyInfo in propertyInfos)
            {
                // Upper-casing both sides makes the match case-insensitive; for example
                // "newregisterpin" becomes "NewRegisterPin". With no match, SelectedTextBox keeps
                // the name as received.
                if (SelectedTextBox.ToUpper() == propertyInfo.Name.ToUpper())
                {
                    SelectedTextBox = (propertyInfo.Name);
                }
            }
        }
        private void PinVisible()
        {
            // An empty box leaves the view unchanged; otherwise the shown text is compared with
            // the masked copy to decide which way to switch.
            if (!string.IsNullOrEmpty(NewRegisterPin))
            {
                if (NewRegisterPin == HideEntryForPasswords)
                {
                    // Revealing: the real digits replace the masked text, the open-eye icon is
                    // shown, and a SwitchKeyboardBarVisibility message with IsVisible false is
                    // sent.
                    NewRegisterPin = NumberEntryForPasswords;
                    EyeIcon = "/Ui.Kiosk;component/Images/eyeIcon.png";
                    WeakReferenceMessenger.Default.Send(new SwitchKeyboardBarVisibility()
                    {
                        IsVisible = false
                    });
                }
                else
                {
                    // Masking again: the masked text and hidden-eye icon return, and the last
                    // password message is re-sent field by field with isKeyboardOpen true. This
                    // instance is itself registered for KeyboardWindowMessage, so KeyboardMessage
                    // also handles the copy and re-applies the masked text and digits.
                    NewRegisterPin = HideEntryForPasswords;
                    EyeIcon = "/Ui.Kiosk;component/Images/hideEyeIcon.png";
                    WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage()
                    {
                        AllUserEntry = CopyforPin.AllUserEntry,
                        HideEntryForPasswords = CopyforPin.HideEntryForPasswords,
                        InputScope = CopyforPin.InputScope,
                        TextBoxName = CopyforPin.TextBoxName,
                        isKeyboardOpen = true,
                        LetterEntry = CopyforPin.LetterEntry,
                        isMoveLeft = CopyforPin.isMoveLeft,
                        isMoveRight = CopyforPin.isMoveRight,
                        isDeleteLastLetter = CopyforPin.isDeleteLastLetter,
                        EntryLength = CopyforPin.EntryLength,
                        CurrentIndex = CopyforPin.CurrentIndex,
                        NextIndex = CopyforPin.NextIndex
                    });
                }
            }
        }
        private void Register()
        {
            // Only the length of the shown text is checked, and it may be the masked form. For
            // example, an empty box shows "Pin is Required", five characters show the six-digit
            // message, and six or more hide the error and submit.
            if (string.IsNullOrEmpty(NewRegisterPin))
            {
                PinErrorText = "Pin is Required";
                PinErrorTextVisibility = Visibility.Visible;
                return;
            }
            else if (NewRegisterPin.Length < 6)
            {
                PinErrorText = "6 Digits Pin is Required";
                PinErrorTextVisibility = Visibility.Visible;
                return;
            }
            else
            {
                PinErrorTextVisibility = Visibility.Collapsed;
                 
            }
            AccountInfo accountInfo = new AccountInfo
            {
                PinNumber = NumberEntryForPasswords,
                AccountId = AccountName
            };
            // The outcome comes back through the RegistrationSuccess or RegistrationFailure
            // handler subscribed in Loaded.
            storedValueActivity.Register(accountInfo, true);
        }

        private void StoredValueActivity_RegistrationFailure(object sender, TransactionData e)
        {
            // Invoke runs the send on the UI dispatcher, so the dialog message is handled on the
            // UI thread whichever thread raises the event, and the raising thread waits until it
            // is done.
            App.Current.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(UserAccountFailControl),
                    Notification = "StoredValueManageFailControl"
                }); 
            });
           
        }

        /// <summary>
        /// On success the account dialog opens with a Timeout of 15000, longer than the 10000
        /// Cancel uses.
        /// </summary>
        private void StoredValueActivity_RegistrationSuccess(object sender, TransactionData e)
        {
            App.Current.Dispatcher.Invoke(() =>
                {
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                    {
                        UserControlType = typeof(UserAccountControl),
                        DialogTimeout = new DialogTimeoutMessage()
                        {
                            Timeout = 15000
                        },
                        Notification = "StoredValueManageAccount"
                    });
                }
            );
            
            
        }

        /// <summary>
        /// Returns to the account dialog without submitting; the entered PIN is kept until the next
        /// Loaded clears it.
        /// </summary>
        private void Cancel()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = typeof(UserAccountControl),
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Timeout = 10000
                },
                Notification = "StoredValueManageAccount"
            });
            
        }
        #endregion
    }
}
