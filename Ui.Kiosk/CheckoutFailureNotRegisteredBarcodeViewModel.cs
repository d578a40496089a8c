/*
 * Runs a checkout-failure dialog that shows the localized not-registered message, with the credit
 * handler's stored-value name passed into the format. The register button starts the session's
 * stored-value activity with a new Register transaction built from Transaction, which other code
 * must set before the button is used. The other button only sends an "EditCart" dialog message.
 * Unloading clears Transaction so the next showing does not reuse it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Common;
using Service.Alert;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class CheckoutFailureNotRegisteredBarcodeViewModel : ObservableObject
    {
        private string _notRegisteredMessage;
        private string _myAccountText;
        private string _editCartText;
      
        public ICommand MyAccountCommand { get; private set; }
        public ICommand EditCartCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public string NotRegisteredMessage
        {
            get { return _notRegisteredMessage; }
            set { _notRegisteredMessage = value; OnPropertyChanged(nameof(NotRegisteredMessage)); }
        }
        public string MyAccountText
        {
            get { return _myAccountText; }
            set { _myAccountText = value; OnPropertyChanged(nameof(MyAccountText)); }
        }
        public string EditCartText
        {
            get { return _editCartText; }
            set { _editCartText = value; OnPropertyChanged(nameof(EditCartText)); }
        }

        /// <summary>
        /// This is set from outside. MyAccount reads it, and ViewUnloaded nulls it.
        /// </summary>
        public TransactionData Transaction { get; set; }

        private ISessionService sessionService;
        private ICreditHandlerService creditHandlerService;
        private ILanguageService languageService;


        public CheckoutFailureNotRegisteredBarcodeViewModel(ISessionService sessionService, ICreditHandlerService creditHandlerService,
            ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            this.creditHandlerService = creditHandlerService;
            languageService = lngSvc;

            // RelayCommand<object> accepts the view's command parameter, which both handlers
            // ignore.
            MyAccountCommand = new RelayCommand<object>(MyAccount);
            EditCartCommand = new RelayCommand<object>(EditCart);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewUnloaded()
        {
            Transaction = null;
        }

        private void ViewLoaded()
        {
            string storedValueName = creditHandlerService.GetStoredValueName();
            // The stored-value name is the first format argument. A template that refers to a
            // higher index makes string.Format throw FormatException.
            NotRegisteredMessage = string.Format(languageService.GetValue("CHECKOUT_NOTREGISTERED_MESSAGE"), storedValueName);
            MyAccountText = languageService.GetValue("REGISTER_NEW_ACCOUNT");
            // The edit-cart button is labelled with the CANCEL text.
            EditCartText = languageService.GetValue("CANCEL");
        }
        
        /// <summary>
        /// A fresh TransactionData with type Register is built rather than reusing Transaction.
        /// CopyStoredValue then carries over stored-value data from the failed transaction.
        /// </summary>
        private void MyAccount(object obj)
        {           
            IStoredValueActivity svActivity = sessionService.GetActivity<IStoredValueActivity>(true);
            TransactionData newTransaction = new TransactionData
            {
                TransactionType = DataModel.TransactionType.Register,
            };
            newTransaction.CopyStoredValue(Transaction);

            // The transaction is handed to the activity before GetInfo(true) is called, so the
            // activity has it when the lookup starts.
            svActivity.SetTransaction(newTransaction);
            svActivity.GetInfo(true);
        }
        private void EditCart(object obj)
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                Notification = "EditCart",
            });
        }
    }
}
