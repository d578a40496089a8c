/*
 * Drives a kiosk screen where a customer either registers a new stored-value account or edits an
 * existing one's name, email, phone, PIN and email/SMS preference. Loaded fills the fields from
 * the injected transaction or blanks them, prepares the on-screen keyboard and subscribes to
 * keyboard messages. Each keystroke message is routed by KeyboardMessage to the property named in
 * the message, using reflection. Register either copies the edits into the existing account or
 * validates a new one, then hands the transaction to the processing view model and asks the dialog
 * host to show the processing control. Callers set transaction and isUpdatingInfo before the view
 * loads, and Unloaded resets both.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using System.Text.RegularExpressions;
using System.Text;

namespace Ui.Kiosk
{
    /// <summary>
    /// The view model is resolved from App.Current.Services, and keyboard input is written into the
    /// instance resolved there, so it is expected to be registered as a single shared instance.
    /// </summary>
    public class NewAccountRegistrationViewModel : ObservableObject
    {
        ILanguageService languageService;
        IDeviceService deviceService;
        IConfigurationService configurationService;
        /// <summary>
        /// Fetched from the session in Loaded, and completed in Cancel when a new registration is
        /// abandoned.
        /// </summary>
        IStoredValueActivity storedValueActivity;
        ISessionService sessionService;
        ICreditHandlerService creditHandlerService;
        /// <summary>
        /// Becomes the AccountId of a newly registered account in Register.
        /// </summary>
        public string BarcodeNumber;
        /// <summary>
        /// Switches Loaded, Register and Cancel between editing an existing account (true) and
        /// registering a new one (false). Unloaded sets it back to false.
        /// </summary>
        public bool isUpdatingInfo;

        /// <summary>
        /// Cached public instance properties, used by TextBoxNameUpdate to match keyboard text-box
        /// names regardless of letter case.
        /// </summary>
        PropertyInfo[] propertyInfos;
        /// <summary>
        /// The last keyboard message that carried a masked PIN, replayed by PinVisible when the PIN
        /// is masked again.
        /// </summary>
        KeyboardWindowMessage CopyforPin;
        /// <summary>
        /// The phone check in Register is given digits only, and a separate rule requires at least
        /// 10 of them.
        /// </summary>
        PhoneAttribute phoneNumberValidator;
        EmailAddressAttribute emailValidator;
        /// <summary>
        /// In edit mode it carries the existing AccountInfo that Loaded displays and Register
        /// overwrites; Register replaces it with a fresh TransactionData for a new account.
        /// </summary>
        public TransactionData transaction;

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand RegisterCommand { get; private set; }
        public ICommand PinVisibleCommand { get; private set; }

        /// <summary>
        /// Each private auto-property here backs a public wrapper that raises PropertyChanged on
        /// every set, even when the value is unchanged. EmailChecked and SMSChecked are the
        /// exception: they compare the value first.
        /// </summary>
        private string barcodeNumberText { get; set; }
        public string BarcodeNumberText
        {
            get { return barcodeNumberText; }
            set
            {
                barcodeNumberText = value;
                OnPropertyChanged(nameof(BarcodeNumberText));
            }
        }
        private string cancelText { get; set; }
        public string CancelText
        {
            get { return cancelText; }
            set
            {
                cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }
        /// <summary>
        /// Email, Name, LastName and PhoneNumber hold the localized field labels set by
        /// LanguageLoads; the customer's typed values live in the NewRegister properties.
        /// </summary>
        private string email { get; set; }
        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                OnPropertyChanged(nameof(Email));
            }
        }
        private string eyeIcon { get; set; }
        public string EyeIcon
        {
            get { return eyeIcon; }
            set
            {
                eyeIcon = value;
                OnPropertyChanged(nameof(EyeIcon));
            }
        }
        private string emailErrorText { get; set; }
        public string EmailErrorText
        {
            get { return emailErrorText; }
            set
            {
                emailErrorText = value;
                OnPropertyChanged(nameof(EmailErrorText));
            }
        }
        private string emailAutoText { get; set; }
        public string EmailAutoText
        {
            get { return emailAutoText; }
            set
            {
                emailAutoText = value;
                OnPropertyChanged(nameof(EmailAutoText));
            }
        }
        private string lastNameErrorText { get; set; }
        public string LastNameErrorText
        {
            get { return lastNameErrorText; }
            set
            {
                lastNameErrorText = value;
                OnPropertyChanged(nameof(LastNameErrorText));
            }
        }
        private string lastName { get; set; }
        public string LastName
        {
            get { return lastName; }
            set
            {
                lastName = value;
                OnPropertyChanged(nameof(LastName));
            }
        }
        private string name { get; set; }
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        private string nameErrorText { get; set; }
        public string NameErrorText
        {
            get { return nameErrorText; }
            set
            {
                nameErrorText = value;
                OnPropertyChanged(nameof(NameErrorText));
            }
        }
        private string newAccountHeaderText { get; set; }
        public string NewAccountHeaderText
        {
            get { return newAccountHeaderText; }
            set
            {
                newAccountHeaderText = value;
                OnPropertyChanged(nameof(NewAccountHeaderText));
            }
        }
        private string newAccountDescriptionText { get; set; }
        public string NewAccountDescriptionText
        {
            get { return newAccountDescriptionText; }
            set
            {
                newAccountDescriptionText = value;
                OnPropertyChanged(nameof(NewAccountDescriptionText));
            }
        }
        /// <summary>
        /// The NewRegister property names must match the TextBoxName values sent by the keyboard,
        /// because KeyboardMessage finds the property to write by that name.
        /// </summary>
        private string newRegisterName { get; set; }
        public string NewRegisterName
        {
            get { return newRegisterName; }
            set
            {
                newRegisterName = value;
                OnPropertyChanged(nameof(NewRegisterName));
            }
        }
        private string newRegisterLastName { get; set; }
        public string NewRegisterLastName
        {
            get { return newRegisterLastName; }
            set
            {
                newRegisterLastName = value;
                OnPropertyChanged(nameof(NewRegisterLastName));
            }
        }
        private string newRegisterEmail { get; set; }
        public string NewRegisterEmail
        {
            get { return newRegisterEmail; }
            set
            {
                newRegisterEmail = value;
                OnPropertyChanged(nameof(NewRegisterEmail));
            }
        }
        private string newRegisterPhoneNumber { get; set; }
        public string NewRegisterPhoneNumber
        {
            get { return newRegisterPhoneNumber; }
            set
            {
                newRegisterPhoneNumber = value;
                OnPropertyChanged(nameof(NewRegisterPhoneNumber));
            }
        }
        /// <summary>
        /// While the PIN is masked, this holds the masking text from HideEntryForPasswords; the
        /// real digits are held in NumberEntryForPasswords.
        /// </summary>
        private string newRegisterPin { get; set; }
        public string NewRegisterPin
        {
            get { return newRegisterPin; }
            set
            {
                newRegisterPin = value;
                OnPropertyChanged(nameof(NewRegisterPin));
            }
        }
        private string phoneNumber { get; set; }
        public string PhoneNumber
        {
            get { return phoneNumber; }
            set
            {
                phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }
        private string pinDescriptionText { get; set; }
        public string PinDescriptionText
        {
            get { return pinDescriptionText; }
            set
            {
                pinDescriptionText = value;
                OnPropertyChanged(nameof(PinDescriptionText));
            }
        }
        private string registerText { get; set; }
        public string RegisterText
        {
            get { return registerText; }
            set
            {
                registerText = value;
                OnPropertyChanged(nameof(RegisterText));
            }
        }
        private string pinText { get; set; }
        public string PinText
        {
            get { return pinText; }
            set
            {
                pinText = value;
                OnPropertyChanged(nameof(PinText));
            }
        }
        private string phoneNumberErrorText { get; set; }
        public string PhoneNumberErrorText
        {
            get { return phoneNumberErrorText; }
            set
            {
                phoneNumberErrorText = value;
                OnPropertyChanged(nameof(PhoneNumberErrorText));
            }
        }
        private string pinErrorText { get; set; }
        public string PinErrorText
        {
            get { return pinErrorText; }
            set
            {
                pinErrorText = value;
                OnPropertyChanged(nameof(PinErrorText));
            }
        }
        private string smsAutoText { get; set; }
        public string SMSAutoText
        {
            get { return smsAutoText; }
            set
            {
                smsAutoText = value;
                OnPropertyChanged(nameof(SMSAutoText));
            }
        }
        /// <summary>
        /// The equality guard keeps the two checkboxes from endlessly resetting each other. Setting
        /// one to true clears the other, and that cleared setter then sees false and does nothing
        /// more.
        /// </summary>
        private bool emailChecked { get; set; }
        public bool EmailChecked
        {
            get { return emailChecked; }
            set
            {
                // Only a real change raises PropertyChanged and runs the exclusion logic.
                if (value != emailChecked)
                {
                    emailChecked = value;
                    OnPropertyChanged(nameof(EmailChecked));
                    EmailBoxChecked();
                }
            }
        }
        /// <summary>
        /// Mirrors EmailChecked, so at most one of email or SMS ends up selected.
        /// </summary>
        private bool smsChecked { get; set; }
        public bool SMSChecked
        {
            get { return smsChecked; }
            set
            {
                if (value != smsChecked)
                {
                    smsChecked = value;
                    OnPropertyChanged(nameof(SMSChecked));
                    SmsBoxChecked();
                }
            }
        }
        private Visibility nameErrorTextVisibility { get; set; }
        public Visibility NameErrorTextVisibility
        {
            get { return nameErrorTextVisibility; }
            set
            {
                nameErrorTextVisibility = value;
                OnPropertyChanged(nameof(NameErrorTextVisibility));
            }
        }
        private Visibility lastNameErrorTextVisibility { get; set; }
        public Visibility LastNameErrorTextVisibility
        {
            get { return lastNameErrorTextVisibility; }
            set
            {
                lastNameErrorTextVisibility = value;
                OnPropertyChanged(nameof(LastNameErrorTextVisibility));
            }
        }
        private Visibility emailErrorTextVisibility { get; set; }
        public Visibility EmailErrorTextVisibility
        {
            get { return emailErrorTextVisibility; }
            set
            {
                emailErrorTextVisibility = value;
                OnPropertyChanged(nameof(EmailErrorTextVisibility));
            }
        }
        private Visibility phoneNumberErrorTextVisibility { get; set; }
        public Visibility PhoneNumberErrorTextVisibility
        {
            get { return phoneNumberErrorTextVisibility; }
            set
            {
                phoneNumberErrorTextVisibility = value;
                OnPropertyChanged(nameof(PhoneNumberErrorTextVisibility));
            }
        }
        private Visibility pinErrorTextVisibility { get; set; }
        public Visibility PinErrorTextVisibility
        {
            get { return pinErrorTextVisibility; }
            set
            {
                pinErrorTextVisibility = value;
                OnPropertyChanged(nameof(PinErrorTextVisibility));
            }
        }


        /// <summary>
        /// Name of the text box the keyboard last targeted; TextBoxNameUpdate rewrites it into the
        /// exact case of a property name.
        /// </summary>
        private string SelectedTextBox = string.Empty;
        /// <summary>
        /// HideEntryForPasswords holds the masked PIN text shown on screen, and
        /// NumberEntryForPasswords holds the real PIN digits that Register stores as PinNumber.
        /// </summary>
        private string HideEntryForPasswords = string.Empty;
        public string NumberEntryForPasswords = string.Empty;
        private string SelectedTextBoxText = string.Empty;
        public NewAccountRegistrationViewModel(ISessionService sessionService, ILanguageService languageService,
            IDeviceService deviceService, ICreditHandlerService creditHandlerService
            )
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
            // Looked up once here, so TextBoxNameUpdate does not reflect on the type for every
            // keystroke.
            propertyInfos = typeof(NewAccountRegistrationViewModel).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            phoneNumberValidator = new PhoneAttribute();
            emailValidator = new EmailAddressAttribute();
            transaction = new TransactionData();
        }

        /// <summary>
        /// Runs each time the view loads. It chooses edit or new mode from transaction and
        /// isUpdatingInfo, which callers must set beforehand.
        /// </summary>
        private void Loaded()
        {
            LanguageLoads();
            storedValueActivity = sessionService.GetActivity<IStoredValueActivity>(true);
            // Paired with the Unregister in Unloaded. WeakReferenceMessenger throws if the same
            // recipient registers twice for a message type, so a second load without an unload
            // would fail here.
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) => { KeyboardMessage(m); });

            // Sets up the shared keyboard to open on the first-name field with the default input
            // scope.
            KeyboardViewModel keyboardViewModel = App.Current.Services.GetService<KeyboardViewModel>();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.InputScope = "Default";
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.TextBoxName = "NewRegisterName";
            keyboardViewModel.isEmptyTextboxAsDefault = true;
            // Edit mode: display the stored account data. The PIN field keeps its current value,
            // but both PIN buffers are cleared below.
            if (transaction?.StoredValueInfo != null)
            {
                AccountInfo accountInfo = transaction.StoredValueInfo;
                this.NewRegisterName = accountInfo.FirstName;
                this.NewRegisterLastName = accountInfo.LastName;
                this.NewRegisterEmail = accountInfo.Email;
                this.NewRegisterPhoneNumber = accountInfo.PhoneNumber;
                // The order matters if both flags are stored as true. EmailChecked = true clears
                // SMS, then SMSChecked = true clears email, so only SMS stays checked.
                this.EmailChecked = accountInfo.isEmailChecked;
                this.SMSChecked = accountInfo.isSMSChecked;
                // Reformats stored digits for display. For example, 5551234567 becomes 555123-4567
                // after the insert at 6, then 555)123-4567, then (555)123-4567. Inserting from the
                // highest index first keeps the earlier positions from shifting.
                if (NewRegisterPhoneNumber?.Length > 6)
                {
                    NewRegisterPhoneNumber = Regex.Replace(NewRegisterPhoneNumber, "[^\\d]", "");
                    StringBuilder numberWithDash = new StringBuilder(NewRegisterPhoneNumber);
                    numberWithDash.Insert(6, '-');
                    numberWithDash.Insert(3, ')');
                    numberWithDash.Insert(0, '(');
                    NewRegisterPhoneNumber = numberWithDash.ToString();
                }
                NumberEntryForPasswords = string.Empty;
                HideEntryForPasswords = string.Empty;
                // Seeds the keyboard buffer with the existing first name, so typing continues from
                // it rather than from an empty box.
                keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.AllUserEntry = NewRegisterName;
            }
            else
            {
                this.NewRegisterName = string.Empty;
                this.NewRegisterLastName = string.Empty;
                this.NewRegisterEmail = string.Empty;
                this.NewRegisterPhoneNumber = string.Empty;
                this.NewRegisterPin = string.Empty;
                NumberEntryForPasswords = string.Empty;
                HideEntryForPasswords = string.Empty;
                this.SMSChecked = false;
                this.EmailChecked = false;
                keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.MakeInitialCapital = true;
            }
            // The PIN always starts masked, with all validation messages hidden.
            EyeIcon = "/Ui.Kiosk;component/Images/hideEyeIcon.png";
            NameErrorTextVisibility = Visibility.Collapsed;
            LastNameErrorTextVisibility = Visibility.Collapsed;
            EmailErrorTextVisibility = Visibility.Collapsed;
            PhoneNumberErrorTextVisibility = Visibility.Collapsed;
            PinErrorTextVisibility = Visibility.Collapsed;
            // The header and button text depend on the mode; edit mode shows no description.
            if (isUpdatingInfo)
            {

                RegisterText = languageService.GetValue("CONFIRM_NEW_INF0");
                NewAccountHeaderText = languageService.GetValue("EDIT_INFO");
                NewAccountDescriptionText = "";
            }
            else
            {
                RegisterText = languageService.GetValue("REGISTER_NEW_ACCOUNT");
                NewAccountHeaderText = languageService.GetValue("REGISTER_NEW_ACCOUNT");
                NewAccountDescriptionText = languageService.GetValue("REGISTER_NEW_ACCOUNT_DESCRIPTION");
            }
        }
        /// <summary>
        /// Stops keyboard delivery and resets transaction and isUpdatingInfo, so the next Loaded
        /// starts blank unless a caller sets them again.
        /// </summary>
        private void Unloaded()
        {
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
            transaction = null;
            isUpdatingInfo = false;
        }

        private void LanguageLoads()
        {
            CancelText = languageService.GetValue("CANCEL");
            Name = languageService.GetValue("FIRST_NAME");
            LastName = languageService.GetValue("LAST_NAME");
            Email = languageService.GetValue("EMAIL");
            PhoneNumber = languageService.GetValue("PHONE_NUMBER");
            EmailAutoText = languageService.GetValue("AUTOMATE_EMAIL");
            SMSAutoText = languageService.GetValue("AUTOMATE_SMS");
            PinText = languageService.GetValue("PIN_FOR_ACCOUNT");
            PinDescriptionText = languageService.GetValue("PIN_DESCRIPTION");
        }

        /// <summary>
        /// Handles every KeyboardWindowMessage while the view is loaded. It always records which
        /// text box is targeted, but only writes a value when the message says the keyboard is
        /// open.
        /// </summary>
        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            SelectedTextBox = m.TextBoxName;
            // GetProperty below is case-sensitive, so the name is first normalized to the
            // property's exact spelling.
            TextBoxNameUpdate();
            if (m.isKeyboardOpen)
            {
                SelectedTextBoxText = m.AllUserEntry;
                PropertyInfo propertyInfo = typeof(NewAccountRegistrationViewModel).GetProperty(SelectedTextBox);
                // A masked entry puts the masking text into the bound property and keeps the real
                // digits in NumberEntryForPasswords. It also stores the message in CopyforPin so
                // PinVisible can replay it.
                if (!string.IsNullOrEmpty(m.HideEntryForPasswords))
                {
                    CopyforPin = m;
                    HideEntryForPasswords = m.HideEntryForPasswords;
                    NumberEntryForPasswords = m.AllUserEntry;
                    // The value is written to the instance from the service provider, not to this
                    // object, which is why this class is expected to be a shared registration.
                    propertyInfo.SetValue(App.Current.Services.GetService<NewAccountRegistrationViewModel>(), HideEntryForPasswords);
                }
                else
                {
                    propertyInfo.SetValue(App.Current.Services.GetService<NewAccountRegistrationViewModel>(), SelectedTextBoxText);
                    return;
                }
            }
        }

        /// <summary>
        /// Makes a case-insensitive match against the cached public properties. For example,
        /// newregisterpin becomes NewRegisterPin. If nothing matches, SelectedTextBox keeps the
        /// incoming text.
        /// </summary>
        private void TextBoxNameUpdate()
        {
            foreach (PropertyInfo info in propertyInfos)
            {
                if (SelectedTextBox.ToUpper() == info.Name.ToUpper())
                {
                    SelectedTextBox = info.Name;
                }
            }
        }

        /// <summary>
        /// Called from the SMSChecked setter: checking SMS unchecks email, while unchecking SMS
        /// leaves email alone.
        /// </summary>
        private void SmsBoxChecked()
        {
            if (SMSChecked)
            {
                EmailChecked = false;
            }
            return;
        }
        /// <summary>
        /// Called from the EmailChecked setter: checking email unchecks SMS.
        /// </summary>
        private void EmailBoxChecked()
        {
            if (EmailChecked)
            {
                SMSChecked = false;
            }
            return;
        }
        /// <summary>
        /// Toggles the PIN between its masked text and its real digits. It does nothing while the
        /// PIN is empty.
        /// </summary>
        private void PinVisible()
        {
            if (!string.IsNullOrEmpty(this.NewRegisterPin))
            {
                // If the field currently shows the masked text, it switches to the real digits,
                // shows the open-eye icon and hides the keyboard bar.
                if (this.NewRegisterPin == HideEntryForPasswords)
                {
                    this.NewRegisterPin = NumberEntryForPasswords;
                    EyeIcon = "/Ui.Kiosk;component/Images/eyeIcon.png";
                    WeakReferenceMessenger.Default.Send<SwitchKeyboardBarVisibility>(new SwitchKeyboardBarVisibility() { IsVisible = false });
                }
                else
                {
                    // Re-masks the field and resends a copy of the last masked keyboard message
                    // with isKeyboardOpen set. This view model is subscribed to that message, so
                    // KeyboardMessage runs again and restores the masked state. This branch reads
                    // CopyforPin, which only KeyboardMessage assigns.
                    this.NewRegisterPin = HideEntryForPasswords;
                    EyeIcon = "/Ui.Kiosk;component/Images/hideEyeIcon.png";
                    WeakReferenceMessenger.Default.Send<KeyboardWindowMessage>(new KeyboardWindowMessage()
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
                        NextIndex = CopyforPin.NextIndex,
                    });
                }
            }
        }


        /// <summary>
        /// Edit mode saves without field validation. New-account mode validates every field and
        /// only moves on when all checks pass.
        /// </summary>
        private void Register()
        {
            if (isUpdatingInfo)
            {
                // Overwrites the existing AccountInfo in place, so whoever else holds that object
                // sees the new values.
                transaction.StoredValueInfo.FirstName = NewRegisterName;
                transaction.StoredValueInfo.LastName = NewRegisterLastName;
                transaction.StoredValueInfo.Email = NewRegisterEmail;
                // Strips display formatting, so (555)123-4567 is stored as 5551234567. A null
                // phone is treated as empty.
                transaction.StoredValueInfo.PhoneNumber = Regex.Replace(NewRegisterPhoneNumber ?? string.Empty, "[^\\d]", "");
                // Uses the real digits, not NewRegisterPin, which may hold masking text.
                transaction.StoredValueInfo.PinNumber = NumberEntryForPasswords;
                transaction.StoredValueInfo.isEmailChecked = EmailChecked;
                transaction.StoredValueInfo.isSMSChecked = SMSChecked;
                // Asks the dialog host to show the processing control, then gives the processing
                // view model this transaction, marked as an information update.
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(StoredValueManageProcessingControl),
                    Notification = "GoBackToAccountManager"
                });
                StoredValueManageProcessingViewModel storedValueManageProcessingViewModel = App.Current.Services.GetService<StoredValueManageProcessingViewModel>();
                if (storedValueManageProcessingViewModel.transaction == null)
                {
                    storedValueManageProcessingViewModel.transaction = new TransactionData();
                }
                transaction.StoredValueInfo.StoredValueTransactionType = StoredValueTransactionType.UpdateInformation;
                storedValueManageProcessingViewModel.transaction = transaction;
                return;
            }
            // A new registration always starts from a fresh transaction, discarding whatever
            // Loaded displayed.
            transaction = new TransactionData();
            // Digits only, used both for validation and for storage. For example, (555)123-4567
            // gives 5551234567, which is 10 digits.
            string phoneNumberDigits = Regex.Replace(NewRegisterPhoneNumber, "[^\\d]", "");
            // Each presence check sets or hides its own message on its own, so every missing field
            // is reported in one pass.
            if (string.IsNullOrEmpty(NewRegisterEmail))
            {
                EmailErrorText = "Email is Required";
                EmailErrorTextVisibility = Visibility.Visible;
            }
            else
            {
                EmailErrorTextVisibility = Visibility.Collapsed;
            }
            // The length check reads the displayed PIN text. Five characters, for example, shows
            // the 6-digit message.
            if (string.IsNullOrEmpty(NewRegisterPin))
            {
                PinErrorText = "Pin is Required";
                PinErrorTextVisibility = Visibility.Visible;
            }
            else if (NewRegisterPin.Length < 6)
            {
                PinErrorText = "6 Digits Pin is Required";
                PinErrorTextVisibility = Visibility.Visible;
            }
            else
            {
                PinErrorTextVisibility = Visibility.Collapsed;
            }
            // Reads the backing value newRegisterName, which always matches NewRegisterName.
            if (string.IsNullOrEmpty(newRegisterName))
            {
                NameErrorText = "Name is Required";
                NameErrorTextVisibility = Visibility.Visible;
            }
            else
            {
                NameErrorTextVisibility = Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(NewRegisterLastName))
            {
                LastNameErrorText = "Last Name is Required";
                LastNameErrorTextVisibility = Visibility.Visible;
            }
            else
            {
                LastNameErrorTextVisibility = Visibility.Collapsed;
            }
            if (string.IsNullOrEmpty(NewRegisterPhoneNumber))
            {
                PhoneNumberErrorText = "Phone Number is Required";
                PhoneNumberErrorTextVisibility = Visibility.Visible;
            }
            else
            {
                PhoneNumberErrorTextVisibility = Visibility.Collapsed;
            }

            //checks if info is valid after save
            if (!string.IsNullOrEmpty(NewRegisterLastName) && !string.IsNullOrEmpty(NewRegisterName) &&
            !string.IsNullOrEmpty(NewRegisterPin) && NewRegisterPin.Length >= 6 && !string.IsNullOrEmpty(NewRegisterEmail) &&
            !string.IsNullOrEmpty(NewRegisterPhoneNumber))
            {
                // Format checks run only when every required field is present. A phone number
                // fails if PhoneAttribute rejects the digits or there are fewer than 10 of them.
                if (!phoneNumberValidator.IsValid(phoneNumberDigits) || phoneNumberDigits.Length < 10)
                {
                    PhoneNumberErrorText = "Please Enter a Valid Phone Number";
                    PhoneNumberErrorTextVisibility = Visibility.Visible;
                }
                if (!emailValidator.IsValid(NewRegisterEmail))
                {
                    EmailErrorText = "Please Enter a Valid Email";
                    EmailErrorTextVisibility = Visibility.Visible;
                }
                // Both the email and the phone must pass before the account is built. Otherwise
                // the screen stays put with the relevant message visible.
                if (emailValidator.IsValid(NewRegisterEmail) && phoneNumberValidator.IsValid(phoneNumberDigits)
                    && phoneNumberDigits.Length >= 10)
                //if the phone number and email passes validation move to processing control
                {
                    EmailErrorTextVisibility = Visibility.Collapsed;
                    PhoneNumberErrorTextVisibility = Visibility.Collapsed;

                    // Stores the phone as digits only and the PIN as the real digits, with
                    // BarcodeNumber as the account id.
                    transaction.StoredValueInfo = new AccountInfo()
                    {
                        FirstName = NewRegisterName,
                        LastName = NewRegisterLastName,
                        Email = NewRegisterEmail,
                        PhoneNumber = phoneNumberDigits,
                        PinNumber = NumberEntryForPasswords,
                        AccountId = BarcodeNumber,
                        isSMSChecked = SMSChecked,
                        isEmailChecked = EmailChecked
                    };

                    // Same hand-off as edit mode, but the transaction is marked as a new
                    // registration.
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(StoredValueManageProcessingControl),
                        Notification = "GoBackToAccountManager"
                    });
                    StoredValueManageProcessingViewModel storedValueManageProcessingViewModel = App.Current.Services.GetService<StoredValueManageProcessingViewModel>();
                    if (storedValueManageProcessingViewModel.transaction == null)
                    {
                        storedValueManageProcessingViewModel.transaction = new TransactionData();
                    }
                    transaction.StoredValueInfo.StoredValueTransactionType = StoredValueTransactionType.NewRegister;
                    storedValueManageProcessingViewModel.transaction = transaction;
                }
            }
        }

        /// <summary>
        /// Edit mode returns to the account screen with a 15000 ms timeout, which is 15 seconds.
        /// New mode completes the stored-value activity from Loaded with a null result and sends
        /// the cancel notification.
        /// </summary>
        private void Cancel()
        {
            if (isUpdatingInfo)
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(UserAccountControl),
                    DialogTimeout = new DialogTimeoutMessage { Timeout = 15000 },
                    Notification = "StoredValueManageAccount"
                });
            }
            else
            {
                // Relies on Loaded having already fetched storedValueActivity from the session.
                this.sessionService.Complete(this.storedValueActivity, null);
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = null,
                    DialogTimeout = null,
                    Notification = "CancelStoredValueManagement"
                });
            }
        }
    }
}
