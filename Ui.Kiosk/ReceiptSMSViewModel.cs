/*
 * Collects a phone number for an SMS receipt, normalizes and validates it, and queues an SMS
 * message for the current transaction. ViewLoaded sets labels and the return screen and points the
 * shared keyboard at CustomerPhoneNumber. Keyboard input comes back as KeyboardWindowMessage and
 * is written into the named property by reflection. Transaction must be set before loading because
 * the prefill reads it. SubmitSMS strips formatting before validating, and both submit and Cancel
 * switch screens by DialogWindowMessage and then clear the number and the transaction.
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
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui.Kiosk
{
    class ReceiptSMSViewModel : ObservableObject
    {
        public ICommand SubmitSMSCommand { get; set; }

        public ICommand CancelCommand { get; set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        private string customerPhoneNumber;
        public string CustomerPhoneNumber
        {
            get { return customerPhoneNumber; }
            set
            {
                customerPhoneNumber = value;
                OnPropertyChanged("CustomerPhoneNumber");
            }
        }


        public TransactionData Transaction { get; set; }
        private string _enterPhoneNumberText;
        public string EnterPhoneNumberText
        {
            get { return _enterPhoneNumberText; }
            set
            {
                _enterPhoneNumberText = value;
                OnPropertyChanged("EnterPhoneNumberText");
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
        private string SelectedTextBox = string.Empty;
        private string SelectedTextBoxText = string.Empty;
        /// <summary>
        /// Screen that Cancel returns to. It is chosen again on each load from the
        /// DISPLAYRECEIPTOPTIONAL setting.
        /// </summary>
        private Type returnType;
        private PhoneAttribute phoneNumberValidator;
        private IConfigurationService configurationService;
        private ILanguageService languageService;
        private DataModel.Repositories.IEquipmentRepository equipmentRepository;
        private ICreditHandlerService creditHandlerService;

        public ReceiptSMSViewModel(IConfigurationService configurationService, ILanguageService languageService, DataModel.Repositories.IEquipmentRepository equipmentRepository, ICreditHandlerService creditHandlerService)
        {
            this.configurationService = configurationService;
            this.languageService = languageService;
            this.equipmentRepository = equipmentRepository;
            this.creditHandlerService = creditHandlerService;
            CancelCommand = new RelayCommand<object>(Cancel);
            SubmitSMSCommand = new RelayCommand(SubmitSMS);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            phoneNumberValidator = new PhoneAttribute();
            // Public instance properties are cached once for the case-insensitive name matching in
            // TextBoxNameUpdate.
            propertyInfos = typeof(ReceiptSMSViewModel).GetProperties(BindingFlags.Instance | BindingFlags.Public);
        }
        
        private void ViewLoaded()
        {
            returnType = configurationService.GetValue(SettingNames.DISPLAYRECEIPTOPTIONAL, true) ? typeof(CheckoutSuccessControl) : typeof(CheckoutSuccessReceiptControl);

            EnterPhoneNumberText = languageService.GetValue("ENTER_PHONE_NUMBER");
            CancelText = languageService.GetValue("CANCEL");
            OKText = languageService.GetValue("OK");
            // ViewUnloaded removes this registration. ViewLoaded does not unregister before
            // registering.
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
            {
                KeyboardMessage(m);
            });
            var keyboardViewModel = App.Current.Services.GetService<KeyboardViewModel>();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.InputScope = "TelephoneNumber";
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.TextBoxName = "CustomerPhoneNumber";
            keyboardViewModel.isEmptyTextboxAsDefault = true;
            // Only VeCashCard or Demo clients prefill from the stored phone number, and only when
            // it is non-empty. The keyboard's AllUserEntry is seeded with the formatted value.
            if ((creditHandlerService.Client is VeCashCard || creditHandlerService.Client is Demo) & !string.IsNullOrEmpty(Transaction.StoredValueInfo?.PhoneNumber))
            {
                
                CustomerPhoneNumber = Transaction.StoredValueInfo.PhoneNumber;
                // Numbers of six or fewer characters are left unformatted.
                if (CustomerPhoneNumber?.Length>6)
                {
                    StringBuilder _sbuilder = new StringBuilder(CustomerPhoneNumber);
                    // Inserting from the highest index down keeps the lower indexes on the
                    // original digits: "1234567890" becomes "123456-7890", then "123)456-7890",
                    // then "(123)456-7890".
                    _sbuilder.Insert(6, '-');
                    _sbuilder.Insert(3, ')');
                    _sbuilder.Insert(0, '(');
                    CustomerPhoneNumber = _sbuilder.ToString();
                }
                keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.AllUserEntry = CustomerPhoneNumber;
            }
        }

        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
        }
        /// <summary>
        /// Writes the keyboard text into the property the message names, and only while the
        /// keyboard is open. The name is first corrected to declared casing, and the value is set
        /// on the instance from the service container.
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
                propertyInfo = typeof(ReceiptSMSViewModel).GetProperty(SelectedTextBox);
                propertyInfo.SetValue(App.Current.Services.GetService<ReceiptSMSViewModel>(), SelectedTextBoxText);
            }
        }
        PropertyInfo[] propertyInfos;
        /// <summary>
        /// Rewrites SelectedTextBox to the declared property name that matches it ignoring case. An
        /// unmatched name stays unchanged.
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
        private void SubmitSMS()
        {
            // Removes every non-digit, so a prefilled "(123)456-7890" becomes "1234567890"; a null
            // number becomes empty.
            CustomerPhoneNumber = Regex.Replace(CustomerPhoneNumber ?? string.Empty, @"[^\d]", "");
            // At least 10 digits are required on top of PhoneAttribute's check, so an empty or
            // short number fails, as does a missing Transaction.
            if (phoneNumberValidator.IsValid(CustomerPhoneNumber) && (CustomerPhoneNumber.Length >= 10) && Transaction!=null)
            {
                equipmentRepository.AddMessage(MessageTypes.SMS, CustomerPhoneNumber, Transaction.TransactionId, "", Transaction.Sale, "");
                CustomerPhoneNumber = string.Empty;
                // With Transaction cleared, a repeated submit takes the failure branch.
                Transaction = null;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = typeof(ReceiptSMSSentSuccessfullyControl), DialogTimeout = new DialogTimeoutMessage { Timeout = 3000 }, Notification = "SMSSent" });
            }
            else
            {
                // The failure view model gets the stripped number and this screen as its return
                // target before the dialog is shown with its 2000 ms timeout.
                var viewModel = App.Current.Services.GetService<ReceiptSMSValidationFailedViewModel>();
                viewModel.ReturnType = typeof(ReceiptSMSControl);
                viewModel.PhoneNumber = CustomerPhoneNumber;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = typeof(ReceiptSMSValidationFailedControl), DialogTimeout = new DialogTimeoutMessage { Timeout = 2000 }, Notification = "SmsValidationFailed" });
            }
        }

        /// <summary>
        /// Passes the transaction to the checkout success view model before clearing it. Unlike the
        /// email screen's Cancel, this dialog message carries a 10000 ms timeout.
        /// </summary>
        private void Cancel(object obj)
        {
            var viewModel = App.Current.Services.GetService<CheckoutSuccessViewModel>();
            viewModel.Transaction = Transaction;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = returnType, DialogTimeout = new DialogTimeoutMessage { Timeout = 10000 }, Notification = "CheckoutSuccess" });
            CustomerPhoneNumber = string.Empty;
            Transaction = null;
        }
    }
}
