/*
 * Runs the cash payment screen of a checkout. Each time the view loads, it takes the session's
 * cash checkout activity, subscribes to its bill-inserted event and to the dialog-timeout message,
 * and fills the localized labels with the warning panel showing. OK swaps to the purchase panel,
 * shows the cart's cash total and the inserted credit, and stops or resumes bill acceptance
 * depending on whether the credit covers that total; each inserted bill repeats the check. Pay
 * now, Cancel and a timeout each hand off to the activity and, for the last two, send a dialog
 * message. ViewLoaded must run before any other command, because only it sets
 * cashCheckoutActivity.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Common;
using Service.Alert;
using Service.Configuration;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using Service.ShoppingCart;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    class CashCheckoutViewModel : ObservableObject
    { 
        private string _cashMessage;
        private string _cashWarningTitle;
        private string _cashWarningMessage;
        private string _cashWarningAgreement;
        private string _balanceMessage;
        private string _balanceMessage1;
        private string _amountAddedMessage;
        private string _cancelText;
        private string _okText;
        private string _payNowText;
        /// <summary>
        /// Set to 1 once the inserted credit covers the cart, and to 2 while it does not;
        /// ViewUnloaded also resets it to 2.
        /// </summary>
        private int _buttonColumnSpan;
        /// <summary>
        /// The warning and purchase panels are toggled as a pair: load and unload show the warning,
        /// and OK switches to the purchase panel.
        /// </summary>
        private Visibility _cashWarningVisible;
        private Visibility _cashPurchaseVisible;

        public ICommand CancelCommand { get; private set; }
        public ICommand OKCommand { get; private set; }
        public ICommand PurchaseCommand { get; private set; }

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public string CashMessage
        {
            get { return _cashMessage; }
            set { _cashMessage = value; OnPropertyChanged(nameof(CashMessage)); }
        }
        public string CashWarningTitle
        {
            get { return _cashWarningTitle; }
            set { _cashWarningTitle = value; OnPropertyChanged(nameof(CashWarningTitle)); }
        }
        public string CashWarningMessage
        {
            get { return _cashWarningMessage; }
            set { _cashWarningMessage = value; OnPropertyChanged(nameof(CashWarningMessage)); }
        }
        public string CashWarningAgreement
        {
            get { return _cashWarningAgreement; }
            set { _cashWarningAgreement = value; OnPropertyChanged(nameof(CashWarningAgreement)); }
        }
        public string BalanceMessage
        {
            get { return _balanceMessage; }
            set { _balanceMessage = value; OnPropertyChanged(nameof(BalanceMessage)); }
        }
        public string BalanceMessage1
        {
            get { return _balanceMessage1; }
            set { _balanceMessage1 = value; OnPropertyChanged(nameof(BalanceMessage1)); }
        }
        public string AmountAddedMessage
        {
            get { return _amountAddedMessage; }
            set { _amountAddedMessage = value; OnPropertyChanged(nameof(AmountAddedMessage)); }
        }
        public string CancelText
        {
            get { return _cancelText; }
            set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); }
        }
        public string OKText
        {
            get { return _okText; }
            set { _okText = value; OnPropertyChanged(nameof(OKText)); }
        }
        public string PayNowText
        {
            get { return _payNowText; }
            set { _payNowText = value; OnPropertyChanged(nameof(PayNowText)); }
        }
        public Visibility CashWarningVisible
        {
            get { return _cashWarningVisible; }
            set { _cashWarningVisible = value; OnPropertyChanged(nameof(CashWarningVisible)); }
        }

        public Visibility CashPurchaseVisible
        {
            get { return _cashPurchaseVisible; }
            set { _cashPurchaseVisible = value; OnPropertyChanged(nameof(CashPurchaseVisible)); }
        }
        public int ButtonColumnSpan
        {
            get { return _buttonColumnSpan; }
            set { _buttonColumnSpan = value; OnPropertyChanged(nameof(ButtonColumnSpan)); }
        }

        public TransactionData currentTransaction { get; set; }

        private ISessionService sessionService;
        private ICashCheckoutActivity cashCheckoutActivity;
        private IShoppingCartService shoppingCartService;
        private ILanguageService languageService;
        private IConfigurationService configuration;
        /// <summary>
        /// Both totals are cached as currency strings (format "c", current culture) so the
        /// dispatcher lambda in the bill handler can read them; under en-US, a CashTotal of 12.5
        /// becomes "$12.50".
        /// </summary>
        string cartTotal;
        string ucbTotal;
        /// <summary>
        /// cashCheckoutActivity is not set here; every command that uses it depends on ViewLoaded
        /// having run first.
        /// </summary>
        public CashCheckoutViewModel(ISessionService session, IShoppingCartService cart, ILanguageService lngSvc, IConfigurationService configuration)
        {
            sessionService = session;
            shoppingCartService = cart;
            languageService = lngSvc;
            this.configuration = configuration;

            CancelCommand = new RelayCommand(Cancel);
            OKCommand = new RelayCommand(OK);
            PurchaseCommand = new RelayCommand(PayNow);         
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewUnloaded()
        {
            // The chained assignment blanks all three messages, so the next showing does not
            // display old balances before OK or a bill refreshes them.
            CashMessage = BalanceMessage = BalanceMessage1 = string.Empty;
            // This detaches the handler so bills inserted later into this activity no longer touch
            // this view model. It relies on ViewLoaded having set cashCheckoutActivity.
            cashCheckoutActivity.BillInserted -= CashCheckoutActivity_BillInserted;
            // This pairs with the Register in ViewLoaded. WeakReferenceMessenger throws if the
            // same recipient registers twice for one message type, so the next load needs this
            // unregister.
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            // These lines restore the warning-first layout, so the screen starts the same way the
            // next time it is shown.
            ButtonColumnSpan = 2;
            CashWarningVisible = Visibility.Visible;   
            CashPurchaseVisible = Visibility.Collapsed;                  
        }

        private void ViewLoaded()
        {           
            // The activity is fetched again on every load, so the handler below attaches to
            // whatever activity the session holds now.
            cashCheckoutActivity = sessionService.GetActivity<ICashCheckoutActivity>(true);  
            cashCheckoutActivity.BillInserted += CashCheckoutActivity_BillInserted;
            // The timeout message may arrive off the UI thread. Dispatcher.Invoke runs TimedOut on
            // the UI thread and blocks the sender until it finishes.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => Application.Current.Dispatcher.Invoke(TimedOut));
            CashMessage = languageService.GetValue("CASH_MESSAGE");
            CashWarningMessage = languageService.GetValue("CASH_WARNING_MESSAGE");
            CashWarningTitle = languageService.GetValue("ATTENTION");
            CashWarningAgreement = languageService.GetValue("CASH_WARNING_AGREEMENT");
            // Unlike the other labels, this one comes from the application resource dictionary.
            // When that key is missing, the indexer returns null and the literal "CANCEL" is used.
            CancelText = Application.Current.Resources["CANCEL"] != null ? 
                Application.Current.Resources["CANCEL"].ToString() : "CANCEL";
            OKText = languageService.GetValue("CONTINUE");
            PayNowText = languageService.GetValue("PAY_NOW");
            CashWarningVisible = Visibility.Visible;
            CashPurchaseVisible = Visibility.Collapsed;
        }

        /// <summary>
        /// The cart total and credit are read on the thread that raised the event, and only the two
        /// message strings are pushed through the dispatcher. For example, with a cart of 10.00 and
        /// credit of 5.00, acceptance stays on; a bill that lifts the credit to 10.00 disables it
        /// and sets the span to 1.
        /// </summary>
        private void CashCheckoutActivity_BillInserted(object sender, TransactionData e)
        {
            decimal cashTotal = shoppingCartService.GetShoppingCartTotal().CashTotal;
            cartTotal = cashTotal.ToString("c");
            ucbTotal = cashCheckoutActivity.GetAvailableCredit().ToString("c");
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BalanceMessage = languageService.GetValue("CART_TOTAL") + " "  + cartTotal;
                BalanceMessage1 = languageService.GetValue("CASH_INSERTED") + " " + ucbTotal;
            }));

            // Equal amounts count as covered. There is no else branch here, so once acceptance is
            // disabled only OK re-enables it.
            if (cashCheckoutActivity.GetAvailableCredit() >= cashTotal)
            {
                cashCheckoutActivity.DisableAcceptance();
                ButtonColumnSpan = 1;
            }

        }

        /// <summary>
        /// This forwards directly to the activity; no credit check is made here.
        /// </summary>
        private void PayNow()
        {
            cashCheckoutActivity.Checkout();
        }

        /// <summary>
        /// OK repeats the bill handler's balance refresh, but on the UI thread, so the messages are
        /// set directly without the dispatcher.
        /// </summary>
        private void OK()
        {
            CashWarningVisible = Visibility.Collapsed;
            CashPurchaseVisible = Visibility.Visible;
            decimal cashTotal = shoppingCartService.GetShoppingCartTotal().CashTotal;
            cartTotal = cashTotal.ToString("c");
            ucbTotal = cashCheckoutActivity.GetAvailableCredit().ToString("c");
            BalanceMessage = languageService.GetValue("CART_TOTAL") + " " + cartTotal;
            BalanceMessage1 = languageService.GetValue("CASH_INSERTED") + " " + ucbTotal;

            // Unlike the bill handler, this branch also switches acceptance back on and restores
            // the span to 2 when credit falls short (for example, 4.00 against a total of 9.00).
            if (cashCheckoutActivity.GetAvailableCredit() >= cashTotal)
            {
                cashCheckoutActivity.DisableAcceptance();
                ButtonColumnSpan = 1;
            }
            else
            {
                cashCheckoutActivity.EnableAcceptance();
                ButtonColumnSpan = 2;
            }
        }
     
        /// <summary>
        /// The transaction is marked timed out on the activity before the failure control is
        /// requested, so the activity's state is set when the dialog appears.
        /// </summary>
        private void TimedOut()
        {
            cashCheckoutActivity.SetTransactionTimedOut();
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(CheckoutFailureControl),
                Notification = "CheckoutFailure"
            });
        }

        /// <summary>
        /// The activity is completed with a null second argument before the dialog is told to
        /// cancel; UserControlType is left at its default.
        /// </summary>
        private void Cancel()
        {
            sessionService.Complete(cashCheckoutActivity, null);
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                Notification = "CancelCheckout",
            });
        }      
    }
}
