/*
 * Backs the sign-in screen for a stored-value account, where the user enters an email or phone
 * number and a PIN through the on-screen keyboard. While the view is loaded, keyboard input
 * arrives as KeyboardWindowMessage through the messenger. KeyboardMessage maps the message's
 * TextBoxName to a public property by reflection and writes the text into the instance resolved
 * from the service provider, keeping a masked and a plain copy of the PIN. Register checks the
 * PIN, opens the processing dialog and hands an AccountInfo to
 * StoredValueManageProcessingViewModel. Cancel completes the stored-value activity, plus the
 * checkout activity in checkout mode, and Unloaded clears the entries and the checkout flag.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;

namespace Ui.Kiosk
{
    public class LogInAccountViewModel : ObservableObject
    {
        private readonly ILanguageService languageService;
        private readonly IDeviceService deviceService;
        private IStoredValueActivity storedValueActivity;
        private readonly ISessionService sessionService;
        private ICheckoutActivity checkoutActivity;
        private PropertyInfo[] propertyInfos;
        public string AccountName;
        /// <summary>
        /// Set from outside. When true, Register marks the request CheckoutMyAccount and Cancel
        /// also completes the checkout activity. Unloaded resets it to false, so it must be set
        /// again for each showing.
        /// </summary>
        public bool isCheckout;
        /// <summary>
        /// Property name taken from the latest keyboard message, corrected to the property's exact
        /// casing by TextBoxNameUpdate.
        /// </summary>
        private string SelectedTextBox = string.Empty;
        /// <summary>
        /// Masked form of the PIN as sent by the keyboard; PinVisible compares NewRegisterPin
        /// against it to tell which form is on screen.
        /// </summary>
        private string HideEntryForPasswords = string.Empty;
        /// <summary>
        /// Plain PIN digits from the keyboard's AllUserEntry; Register sends these as PinNumber.
        /// </summary>
        public string NumberEntryForPasswords = string.Empty;
        private string SelectedTextBoxText = string.Empty;
        /// <summary>
        /// The last keyboard message that carried a masked entry. PinVisible resends a copy of it
        /// to reopen the keyboard on the PIN field.
        /// </summary>
        private KeyboardWindowMessage CopyforPin;
        private readonly PhoneAttribute phoneNumberValidator;
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand RegisterCommand { get; private set; }
        public ICommand PinVisibleCommand { get; private set; }
        public ICommand ForgetPinCommand { get; private set; }
        private string loginAccountHeaderText { get; set; }
        private readonly EmailAddressAttribute emailValidator;
        public string LoginAccountHeaderText
        {
            get => loginAccountHeaderText;
            set
            {
                loginAccountHeaderText = value;
                OnPropertyChanged(nameof(LoginAccountHeaderText));
            }
        }

        private string loginAccountDescriptionText { get; set; }
        public string LoginAccountDescriptionText
        {
            get => loginAccountDescriptionText;
            set
            {
                loginAccountDescriptionText = value;
                OnPropertyChanged(nameof(LoginAccountDescriptionText));
            }
        }

        private string emailOrPhoneNumberEntry { get; set; }
        public string EmailOrPhoneNumberEntry
        {
            get => emailOrPhoneNumberEntry;
            set
            {
                emailOrPhoneNumberEntry = value;
                OnPropertyChanged(nameof(EmailOrPhoneNumberEntry));
            }
        }
        /// <summary>
        /// Bound PIN box. It holds either HideEntryForPasswords or NumberEntryForPasswords,
        /// depending on the PinVisible toggle.
        /// </summary>
        private string newRegisterPin { get; set; }
        public string NewRegisterPin
        {
            get => newRegisterPin;
            set
            {
                
                newRegisterPin = value;

                OnPropertyChanged(nameof(NewRegisterPin));
            }
        }

        private string emailOrPhoneText { get; set; }
        public string EmailOrPhoneText
        {
            get => emailOrPhoneText;
            set
            {
                emailOrPhoneText = value;
                OnPropertyChanged(nameof(EmailOrPhoneText));
            }
        }

        private string cancelText { get; set; }
        public string CancelText
        {
            get => cancelText;
            set
            {
                cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }

        private string pinDescriptionText { get; set; }
        public string PinDescriptionText
        {
            get => pinDescriptionText;
            set
            {
                pinDescriptionText = value;
                OnPropertyChanged(nameof(PinDescriptionText));
            }
        }

        private string signInText { get; set; }
        public string SignInText
        {
            get => signInText;
            set
            {
                signInText = value;
                OnPropertyChanged(nameof(SignInText));
            }
        }

        private string pinText { get; set; }
        public string PinText
        {
            get => pinText;
            set
            {
                pinText = value;
                OnPropertyChanged(nameof(PinText));
            }
        }

        private string eyeIcon { get; set; }
        public string EyeIcon
        {
            get => eyeIcon;
            set
            {
                eyeIcon = value;
                OnPropertyChanged(nameof(EyeIcon));
            }
        }

        private string pinErrorText { get; set; }
        public string PinErrorText
        {
            get => pinErrorText;
            set
            {
                pinErrorText = value;
                OnPropertyChanged(nameof(PinErrorText));
            }
        }

        private string forgetPinText { get; set; }
        public string ForgetPinText
        {
            get => forgetPinText;
            set
            {
                forgetPinText = value;
                OnPropertyChanged(nameof(ForgetPinText));
            }
        }

        private Visibility pinErrorTextVisibility { get; set; }
        public Visibility PinErrorTextVisibility
        {
            get => pinErrorTextVisibility;
            set
            {
                pinErrorTextVisibility = value;
                OnPropertyChanged(nameof(PinErrorTextVisibility));
            }
        }
        public LogInAccountViewModel(
            ISessionService sessionService,
            ILanguageService languageService,
            IDeviceService deviceService)
        {
            this.languageService = languageService;
            this.sessionService = sessionService;
            this.deviceService = deviceService;

            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            CancelCommand = new RelayCommand(Cancel);
            RegisterCommand = new RelayCommand(Register);
            PinVisibleCommand = new RelayCommand(PinVisible);
            ForgetPinCommand = new RelayCommand(ForgetPin);

            // Called only here, so the captions use the language active when the instance is built
            // and are not refreshed by Loaded.
            LanguageLoads();

            // Public instance properties are cached once for the case-insensitive name lookup in
            // TextBoxNameUpdate.
            propertyInfos = typeof(LogInAccountViewModel).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            phoneNumberValidator = new PhoneAttribute();
            emailValidator = new EmailAddressAttribute();
        }

        private void Loaded()
        {
            // Cancel later completes this activity.
            storedValueActivity = sessionService.GetActivity<IStoredValueActivity>(true);
            
            // Keyboard input reaches this view model only between Loaded and Unloaded, which
            // unregisters it.
            WeakReferenceMessenger.Default.Register(this, (object r, KeyboardWindowMessage m) => { KeyboardMessage(m); });

            // Prepares the keyboard's opening message to target EmailOrPhoneNumberEntry with an
            // email input scope, preloading any text already entered.
            KeyboardViewModel keyboardViewModel = App.Current.Services.GetService<KeyboardViewModel>();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.InputScope = nameof(InputScopeNameValue.EmailSmtpAddress);
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.TextBoxName = nameof(EmailOrPhoneNumberEntry);
            if (!string.IsNullOrEmpty(EmailOrPhoneNumberEntry))
            {
                keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.AllUserEntry = EmailOrPhoneNumberEntry.ToString();
            }

            keyboardViewModel.isEmptyTextboxAsDefault = true;

            // Starts in the hidden state that PinVisible toggles away from.
            EyeIcon = "/Ui.Kiosk;component/Images/hideEyeIcon.png";
        }

        private void Unloaded()
        {
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);

            isCheckout = false;

            // Both PIN forms, the box and the account entry are cleared, so the next showing
            // starts empty.
            NumberEntryForPasswords = string.Empty;
            HideEntryForPasswords = string.Empty;
            NewRegisterPin = string.Empty;
            EmailOrPhoneNumberEntry = string.Empty;
            PinErrorTextVisibility = Visibility.Collapsed;
        }

        private void LanguageLoads()
        {
            CancelText = languageService.GetValue("CANCEL");
            LoginAccountHeaderText = languageService.GetValue("LOGIN_ACCOUNT_HEADER");
            LoginAccountDescriptionText = languageService.GetValue("LOGIN_ACCOUNT_DESCRIPTION");
            SignInText = languageService.GetValue("SIGNIN");
            EmailOrPhoneText = languageService.GetValue("EMAIL_PHONE_NUMBER");
            PinText = languageService.GetValue("PIN_FOR_ACCOUNT");
            PinDescriptionText = languageService.GetValue("PIN_DESCRIPTION");
            ForgetPinText = languageService.GetValue("FORGOT_YOUR_PIN");
        }

        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            SelectedTextBox = m.TextBoxName;
            TextBoxNameUpdate();
           
            
            // A message with isKeyboardOpen false only updates SelectedTextBox and writes no text.
            if (m.isKeyboardOpen)
            {
                SelectedTextBoxText = m.AllUserEntry.ToString();
                // GetProperty matches case-sensitively, which is why TextBoxNameUpdate runs first;
                // for example "EMAILORPHONENUMBERENTRY" becomes "EmailOrPhoneNumberEntry".
                var propertyInfo = typeof(LogInAccountViewModel).GetProperty(SelectedTextBox);
                // A masked entry marks the PIN field. The bound property gets the masked text, the
                // plain digits go to NumberEntryForPasswords, and the message is kept for
                // PinVisible.
                if (!string.IsNullOrEmpty(m.HideEntryForPasswords))
                {
                    CopyforPin = m;

                    HideEntryForPasswords = m.HideEntryForPasswords.ToString();
                    NumberEntryForPasswords = m.AllUserEntry.ToString();
                    // The value is written to the LogInAccountViewModel resolved from
                    // App.Current.Services, not through this reference.
                    propertyInfo.SetValue(App.Current.Services.GetService<LogInAccountViewModel>(), HideEntryForPasswords);
                }
                else
                {
                    propertyInfo.SetValue(App.Current.Services.GetService<LogInAccountViewModel>(), SelectedTextBoxText);
                }

            }
        }

        /// <summary>
        /// Compares upper-cased names and, on a match, replaces SelectedTextBox with the property's
        /// exact name; with no match the name stays as received.
        /// </summary>
        private void TextBoxNameUpdate()
        {
            foreach (var pInfo in propertyInfos)
            {
                if (SelectedTextBox.ToUpper() == pInfo.Name.ToUpper())
                {
                    SelectedTextBox = pInfo.Name;
                }
            }
        }

        /// <summary>
        /// Toggles the PIN display and does nothing when the box is empty. If the box shows the
        /// masked text, it switches to the plain digits, shows the open-eye icon and hides the
        /// keyboard bar. Otherwise it restores the masked text and the hidden icon and resends the
        /// last PIN message so the keyboard reopens.
        /// </summary>
        private void PinVisible()
        {

            if (!string.IsNullOrEmpty(NewRegisterPin))
            {
                if (NewRegisterPin == HideEntryForPasswords)
                {
                    NewRegisterPin = NumberEntryForPasswords;
                    EyeIcon = "/Ui.Kiosk;component/Images/eyeIcon.png";
                    WeakReferenceMessenger.Default.Send(new SwitchKeyboardBarVisibility() { IsVisible = false});
                }
                else
                {
                    NewRegisterPin = HideEntryForPasswords;
                    EyeIcon = "/Ui.Kiosk;component/Images/hideEyeIcon.png";
                    // A new message is built field by field from CopyforPin, with isKeyboardOpen
                    // forced to true.
                    WeakReferenceMessenger.Default.Send(new KeyboardWindowMessage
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

        private void ForgetPin()
        {

            // Only opens the ForgetPinControl dialog; no account data is passed along.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(ForgetPinControl),
                Notification = "ForgetPin"
            });

        }

        private void Register()
        {

            // PIN checks: empty shows the missing-PIN error, and fewer than 6 characters shows the
            // six-digit error. For example, "12345" fails and "123456" passes. Either failure
            // returns before any request is made.
            if (string.IsNullOrEmpty(NewRegisterPin))
            {
                PinErrorText = languageService.GetValue("PIN_MISSING_ERROR");
                PinErrorTextVisibility = Visibility.Visible;
                return;
            }
            else if (NewRegisterPin.Length < 6)
            {
                PinErrorText = languageService.GetValue("PIN_6_DIGITS");
                PinErrorTextVisibility = Visibility.Visible;
                return;
            }
            else
            {
                PinErrorTextVisibility = Visibility.Collapsed;
            }
            
            // Without an email or phone entry, nothing is sent and no error is shown.
            if (!string.IsNullOrEmpty(NewRegisterPin) && !string.IsNullOrEmpty(EmailOrPhoneNumberEntry))
            {
                var accountInfo = new AccountInfo();
                accountInfo.SearchEntry = EmailOrPhoneNumberEntry;
                // The plain digits are sent, not NewRegisterPin, which may hold the masked text.
                accountInfo.PinNumber = NumberEntryForPasswords;

                // The dialog is requested before the processing view model's transaction is filled
                // in below.
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(StoredValueManageProcessingControl),
                    Notification = "LogInExistingAccount"
                });
                StoredValueManageProcessingViewModel storedValueManageProcessingViewModel =
                    App.Current.Services.GetService<StoredValueManageProcessingViewModel>();
                // An existing transaction is reused, and only its StoredValueInfo is replaced.
                if (storedValueManageProcessingViewModel.transaction is null)
                {
                    storedValueManageProcessingViewModel.transaction = new TransactionData();
                }
                storedValueManageProcessingViewModel.transaction.StoredValueInfo = accountInfo;
                // Defaults to Credit and becomes CheckoutMyAccount in checkout mode.
                storedValueManageProcessingViewModel.transaction.StoredValueInfo.StoredValueTransactionType =
                    StoredValueTransactionType.Credit;
                if (isCheckout)
                {
                    storedValueManageProcessingViewModel.transaction.StoredValueInfo.StoredValueTransactionType = StoredValueTransactionType.CheckoutMyAccount;
                }

            }
           

        }

        private void Cancel()
        {
            // Completes the activity fetched in Loaded. In checkout mode it also completes the
            // checkout activity, then closes the dialog with a null control type.
            sessionService.Complete(storedValueActivity);
            if (isCheckout)
            {
                sessionService.Complete(sessionService.GetActivity<ICheckoutActivity>(), null);
            }
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = null,
                Notification = "CloseDialog"
            });
            return;

        }


    }
}
