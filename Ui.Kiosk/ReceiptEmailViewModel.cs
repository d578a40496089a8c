/*
 * Collects an email address for a receipt on the kiosk, validates it and queues an email message
 * for the current transaction. ViewLoaded sets the localized labels, picks the screen to return to
 * and points the shared on-screen keyboard at CustomerEmail. Keyboard input then arrives as
 * KeyboardWindowMessage and is written back into the matching property by reflection. Callers must
 * set Transaction before the view loads, because loading reads its stored value info. SubmitEmail
 * or Cancel then sends a DialogWindowMessage to switch screens and clears CustomerEmail and
 * Transaction, so the next visit starts empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Language;
using Service.Middleware;
using Service.Session;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class ReceiptEmailViewModel : ObservableObject
    {
        private IMiddlewareService MiddlewareService;
        private ISessionService SessionService;
        private IConfigurationService configurationService;
        private ILanguageService languageService;
        private DataModel.Repositories.IEquipmentRepository equipmentRepository;
        private ICreditHandlerService creditHandlerService;

        public ICommand SubmitEmailCommand { get; }

        public ICommand CancelCommand { get; set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        /// <summary>
        /// Holds the address being typed. It is reset on load, after a successful submit and on
        /// cancel.
        /// </summary>
        private string customerEmail;
        public string CustomerEmail
        {
            get { return customerEmail; }
            set
            {
                customerEmail = value;
                OnPropertyChanged("CustomerEmail");
            }
        }

        private TextBox tbCustomerEmail;
        public TextBox TbCustomerEmail
        {
            get { return tbCustomerEmail; }
            set
            {
                tbCustomerEmail = value;
                OnPropertyChanged("TbCustomerEmail");
            }
        }

        public TransactionData Transaction { get; set; }
        private string _enterEmailText;
        public string EnterEmailText
        {
            get { return _enterEmailText; }
            set
            {
                _enterEmailText = value;
                OnPropertyChanged("EnterEmailText");
            }
        }
        private string _cancelText;
        public string CancelText
        {
            get { return _cancelText; }
            set
            {
                _cancelText = value;
                OnPropertyChanged("CancelText");
            }
        }
        private string _okText;
        public string OKText
        {
            get { return _okText; }
            set
            {
                _okText = value;
                OnPropertyChanged("OKText");
            }
        }
        /// <summary>
        /// Property name the keyboard last targeted. TextBoxNameUpdate rewrites it to this class's
        /// exact casing before reflection uses it.
        /// </summary>
        private string SelectedTextBox = string.Empty;
        private string SelectedTextBoxText = string.Empty;

        /// <summary>
        /// Checks address syntax only. SubmitEmail tests for an empty address separately before
        /// calling it.
        /// </summary>
        private EmailAddressAttribute emailValidator;
        /// <summary>
        /// Screen that Cancel returns to. It is chosen again on each load from the
        /// DISPLAYRECEIPTOPTIONAL setting.
        /// </summary>
        private Type returnType;

        public ReceiptEmailViewModel(IMiddlewareService middlewareService, ISessionService sessionService, IConfigurationService configurationService, ILanguageService languageService, DataModel.Repositories.IEquipmentRepository equipmentRepository, ICreditHandlerService creditHandlerService)
        {
            MiddlewareService = middlewareService;

            SessionService = sessionService;
            this.configurationService = configurationService;
            this.languageService = languageService;
            this.equipmentRepository = equipmentRepository;
            this.creditHandlerService = creditHandlerService;

            emailValidator = new EmailAddressAttribute();
            CancelCommand = new RelayCommand<object>(Cancel);
            SubmitEmailCommand = new RelayCommand<string>(SubmitEmail);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            // Public instance properties are cached once, so TextBoxNameUpdate can match keyboard
            // target names without reflecting on every keyboard message.
            propertyInfos = typeof(ReceiptEmailViewModel).GetProperties(BindingFlags.Instance | BindingFlags.Public);
        }
        private void ViewLoaded()
        {
            // Clears any address left from a previous visit before the stored-value prefill below
            // may replace it.
            CustomerEmail = "";
            // Unregistering first stops repeated loads from registering the same recipient twice,
            // which WeakReferenceMessenger rejects with an exception.
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
            {
                KeyboardMessage(m);
            });
            // When the setting is absent, the default true selects CheckoutSuccessControl; false
            // selects CheckoutSuccessReceiptControl.
            returnType = configurationService.GetValue(SettingNames.DISPLAYRECEIPTOPTIONAL, true) ? typeof(CheckoutSuccessControl) : typeof(CheckoutSuccessReceiptControl);

            EnterEmailText = languageService.GetValue("ENTER_EMAIL");
            CancelText = languageService.GetValue("CANCEL");
            OKText = languageService.GetValue("OK");

            // The keyboard view model comes from the service container, so this configures the
            // app's shared keyboard. TextBoxName must equal a property name in this class for
            // KeyboardMessage to write input back.
            var keyboardViewModel = App.Current.Services.GetService<KeyboardViewModel>();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.InputScope = "EmailSmtpAddress";
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.TextBoxName = "CustomerEmail";

            // Only VeCashCard or Demo clients prefill the address from the transaction's stored
            // value info, and only when that email is non-empty. The keyboard's AllUserEntry is
            // seeded with the same text so it opens showing it.
            if ((creditHandlerService.Client is VeCashCard || creditHandlerService.Client is Demo) & !string.IsNullOrEmpty(Transaction.StoredValueInfo?.Email))
            {
                CustomerEmail = Transaction.StoredValueInfo.Email;
                keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.AllUserEntry = CustomerEmail;
            }
        }

        /// <summary>
        /// Pairs with the registration in ViewLoaded, so keyboard messages stop once the view is
        /// gone.
        /// </summary>
        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
        }
        /// <summary>
        /// Copies the keyboard text into the property named by the message, but only while the
        /// keyboard reports itself open; when it is closed, only the selected name changes. The
        /// name is normalized first, so "customeremail" resolves to CustomerEmail. The value is set
        /// on the instance resolved from the service container.
        /// </summary>
        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            var isKeyboardOpen = m.isKeyboardOpen;
            SelectedTextBox = m.TextBoxName;
            TextBoxNameUpdate();
            
            if (isKeyboardOpen)
            {
                SelectedTextBoxText = m.AllUserEntry;
                PropertyInfo propertyInfo;
                propertyInfo = typeof(ReceiptEmailViewModel).GetProperty(SelectedTextBox);
                propertyInfo.SetValue(App.Current.Services.GetService<ReceiptEmailViewModel>(), SelectedTextBoxText);
            }   
        }
        PropertyInfo[] propertyInfos;
        /// <summary>
        /// Replaces SelectedTextBox with the declared property name that matches it ignoring case.
        /// A name that matches no property stays as received.
        /// </summary>
        private void TextBoxNameUpdate()
        {
            foreach (PropertyInfo prop in propertyInfos)
            {
                if (SelectedTextBox.ToUpper() == prop.Name.ToUpper())
                {
                    SelectedTextBox = prop.Name;
                }
            }
        }
        /// <summary>
        /// The command parameter is overwritten with CustomerEmail, so the bound property is what
        /// gets validated and stored. Success needs a non-empty, valid address and a Transaction;
        /// otherwise the validation-failed dialog is shown.
        /// </summary>
        private void SubmitEmail(string email)
        {
            email = CustomerEmail;
            if (!string.IsNullOrEmpty(email) && emailValidator.IsValid(email) && Transaction != null)
            {
                // Queues an EMAIL message carrying the address, the transaction id and the sale.
                equipmentRepository.AddMessage(MessageTypes.EMAIL, email, Transaction.TransactionId, "", Transaction.Sale, "");
                CustomerEmail = string.Empty;
                // With Transaction cleared, a second submit before a new transaction is assigned
                // takes the failure branch.
                Transaction = null;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = typeof(ReceiptEmailSentSuccessfullyControl), DialogTimeout = new DialogTimeoutMessage { Timeout = 3000 }, Notification = "EmailSent" });
            }
            else
            {
                // The failure view model is set up before the dialog message is sent, so it loads
                // with the rejected address and returns to this email screen on timeout.
                var viewModel = App.Current.Services.GetService<ReceiptEmailValidationFailedViewModel>();
                viewModel.ReturnType = typeof(ReceiptEmailControl);
                viewModel.Email = email;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = typeof(ReceiptEmailValidationFailedControl), DialogTimeout = new DialogTimeoutMessage { Timeout = 3000 }, Notification = "EmailValidationFailed" });
            }
        }

        /// <summary>
        /// Hands the transaction to the checkout success view model before clearing it here; in the
        /// reverse order it would receive null. This dialog message carries no timeout.
        /// </summary>
        private void Cancel(object obj)
        {
            var viewModel = App.Current.Services.GetService<CheckoutSuccessViewModel>();
            viewModel.Transaction = Transaction;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = returnType, Notification = "CheckoutSuccess" });
            CustomerEmail = string.Empty;
            Transaction = null;
        }
    }
}
