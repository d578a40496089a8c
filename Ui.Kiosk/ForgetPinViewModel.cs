/*
 * Runs a forgot-PIN dialog. Labels are set once at construction. On each load, it fetches the
 * stored-value activity, subscribes to keyboard messages, and presets the shared KeyboardViewModel
 * to open on EmailOrPhoneNumberEntry with an email input scope. Each keyboard message names a text
 * box, which is matched case-insensitively against this class's public properties; while the
 * keyboard is open, the typed text is written by reflection into that property on the instance
 * resolved from the service container. Register checks that the entry is non-empty, asks for the
 * stored-value processing control, and hands that view model a ForgetPin AccountInfo that carries
 * the entry.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui.Kiosk
{
   public class ForgetPinViewModel : ObservableObject
    {
        #region Commands
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand RegisterCommand { get; private set; }
        public ICommand PinVisibleCommand { get; private set; }
        public ICommand ForgetPinCommand { get; private set; }
        #endregion

        #region Properties

        /// <summary>
        /// These backing properties are private, so they are absent from propertyInfos. Keyboard
        /// messages can therefore reach only the public names, such as EmailOrPhoneNumberEntry.
        /// </summary>
        private string forgetPinHeaderText { get; set; }
        public string ForgetPinHeaderText
        {
            get { return forgetPinHeaderText; }
            set { forgetPinHeaderText = value; OnPropertyChanged(nameof(ForgetPinHeaderText)); }
        }
        private string forgetPinDescriptionText { get; set; }
        public string ForgetPinDescriptionText
        {
            get { return forgetPinDescriptionText; }
            set { forgetPinDescriptionText = value; OnPropertyChanged(nameof(ForgetPinDescriptionText)); }
        }
        private string emailOrPhoneNumberEntry { get; set; }
        public string EmailOrPhoneNumberEntry
        {
            get { return emailOrPhoneNumberEntry; }
            set { emailOrPhoneNumberEntry = value; OnPropertyChanged(nameof(EmailOrPhoneNumberEntry)); }
        }
        private string emailOrPhoneText { get; set; }
        public string EmailOrPhoneText
        {
            get { return emailOrPhoneText; }
            set { emailOrPhoneText = value; OnPropertyChanged(nameof(EmailOrPhoneText)); }
        }
        private string cancelText { get; set; }
        public string CancelText
        {
            get { return cancelText; }
            set { cancelText = value; OnPropertyChanged(nameof(CancelText)); }
        }
        private string signInText { get; set; }
        public string SignInText
        {
            get { return signInText; }
            set { signInText = value; OnPropertyChanged(nameof(SignInText)); }
        }
        private string eyeIcon { get; set; }
        public string EyeIcon
        {
            get { return eyeIcon; }
            set { eyeIcon = value; OnPropertyChanged(nameof(EyeIcon)); }
        }
        private string pinRecoverStatusText { get; set; }
        public string PinRecoverStatusText
        {
            get { return pinRecoverStatusText; }
            set { pinRecoverStatusText = value; OnPropertyChanged(nameof(PinRecoverStatusText)); }
        }
        #endregion

        private ILanguageService languageService;
        private IDeviceService deviceService;
        private IConfigurationService configurationService;
        private IStoredValueActivity storedValueActivity;
        private ISessionService sessionService;
        private ICreditHandlerService creditHandlerService;
        /// <summary>
        /// This is cached once in the constructor and used only as the name table for
        /// TextBoxNameUpdate.
        /// </summary>
        private PropertyInfo[] propertyInfos;
        /// <summary>
        /// This holds the text-box name from the last keyboard message, rewritten to the exact
        /// casing of the matching property when one exists.
        /// </summary>
        private string SelectedTextBox = string.Empty;
        private string SelectedTextBoxText = string.Empty;

        public string AccountName;
        private KeyboardWindowMessage CopyforPin;

        private PhoneAttribute phoneNumberValidator;
        private EmailAddressAttribute emailValidator;
        public ForgetPinViewModel(ISessionService sessionService, ILanguageService languageService, IDeviceService deviceService,
            ICreditHandlerService creditHandlerService)
        {
            this.deviceService = deviceService;
            this.languageService = languageService;
            this.sessionService = sessionService;
            this.creditHandlerService = creditHandlerService;
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            CancelCommand = new RelayCommand(Cancel);
            RegisterCommand = new RelayCommand(Register);
            ForgetPinCommand = new RelayCommand(ForgetPin);
            // Labels are loaded in the constructor only, so unlike the entry and status text they
            // are not refreshed on each load.
            LanguageLoads();
            propertyInfos = typeof(ForgetPinViewModel).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            phoneNumberValidator = new PhoneAttribute();
            emailValidator = new EmailAddressAttribute();
        }

        #region Private Methods: ViewLoaded/Unloaded, Other Methods
        private void ViewLoaded()
        {
            storedValueActivity = sessionService.GetActivity<IStoredValueActivity>(true);
            // This pairs with the Unregister in ViewUnloaded. Registering the same recipient twice
            // for this message type throws, so loads and unloads must alternate.
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) => KeyboardMessage(m));
            // The shared keyboard view model is preset so that the keyboard opens on
            // EmailOrPhoneNumberEntry with an email input scope. It must be fetched from the
            // container so the keyboard sees the same instance.
            KeyboardViewModel keyboardViewModel = App.Current.Services.GetService<KeyboardViewModel>();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.InputScope = "EmailSmtpAddress";
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.TextBoxName = "EmailOrPhoneNumberEntry";
            keyboardViewModel.isEmptyTextboxAsDefault = true;
            EyeIcon = "/Ui.Kiosk;component/Images/hideEyeIcon.png";
            // The entry and any earlier status message are cleared every time the dialog is shown.
            EmailOrPhoneNumberEntry = string.Empty;
            PinRecoverStatusText = string.Empty;
        }
        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
        }
        private void LanguageLoads()
        {
            CancelText = languageService.GetValue("CANCEL");
            ForgetPinHeaderText = languageService.GetValue("FORGET_PIN_HEADER");
            ForgetPinDescriptionText = languageService.GetValue("FORGET_PIN_DESCRIPTION");
            SignInText = languageService.GetValue("SIGNIN");
            EmailOrPhoneText = languageService.GetValue("EMAIL_PHONE_NUMBER");

        }
        /// <summary>
        /// The name is normalized on every message, but the text is copied only while the keyboard
        /// reports it is open. A null TextBoxName would throw inside TextBoxNameUpdate.
        /// </summary>
        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            SelectedTextBox = m.TextBoxName;
            TextBoxNameUpdate();
            if (m.isKeyboardOpen)
            {
                SelectedTextBoxText = m.AllUserEntry;
                // The write goes through the public setter, so OnPropertyChanged fires. For
                // example, "EMAILORPHONENUMBERENTRY" is first rewritten to
                // "EmailOrPhoneNumberEntry", because GetProperty is case-sensitive. A name that
                // matches no property makes GetProperty return null and SetValue throw.
                typeof(ForgetPinViewModel).GetProperty(SelectedTextBox).SetValue(App.Current.Services.GetService<ForgetPinViewModel>(), SelectedTextBoxText);
            }
        }
        /// <summary>
        /// The comparison is by upper-cased names and the loop does not stop early, so the last
        /// match wins. With no match, SelectedTextBox keeps the name from the message.
        /// </summary>
        private void TextBoxNameUpdate()
        {
            foreach (PropertyInfo property in propertyInfos)
            {
                if (SelectedTextBox.ToUpper() == property.Name.ToUpper())
                {
                    SelectedTextBox = property.Name;
                }
            }
        }

        /// <summary>
        /// This sends a dialog request for ForgetPinControl again with the "ForgetPin"
        /// notification.
        /// </summary>
        private void ForgetPin()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(ForgetPinControl),
                Notification = "ForgetPin",
            });
        }

        private void Register()
        {
            // Only null or empty input is rejected, so whitespace passes. The status text is a
            // literal rather than a languageService lookup.
            if (string.IsNullOrEmpty(EmailOrPhoneNumberEntry))
            {
                PinRecoverStatusText = "Please enter your phone number or email";
                return;
            }
            AccountInfo newAccountInfo = new AccountInfo()
            {
                SearchEntry = EmailOrPhoneNumberEntry,
            };
            // The dialog request goes out before the processing view model receives its
            // transaction. Both steps finish within this method.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(StoredValueManageProcessingControl),
                Notification = "GoBackToAccountManager",
            });
            StoredValueManageProcessingViewModel storedValueManageProcessingViewModel = App.Current.Services.GetService<StoredValueManageProcessingViewModel>();
            newAccountInfo.StoredValueTransactionType = StoredValueTransactionType.ForgetPin;
            // An existing transaction is kept and only its StoredValueInfo is replaced. A new
            // TransactionData is created only when there is none.
            if (storedValueManageProcessingViewModel.transaction == null)
                storedValueManageProcessingViewModel.transaction = new TransactionData();
            storedValueManageProcessingViewModel.transaction.StoredValueInfo = newAccountInfo;
        }

        /// <summary>
        /// This requests closing the dialog with no control type attached.
        /// </summary>
        private void Cancel()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = null,
                Notification = "CloseDialog",
            });
        }

        #endregion
    }
}
