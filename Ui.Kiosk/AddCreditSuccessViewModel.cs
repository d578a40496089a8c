/*
 * Backs the screen shown after a credit reload succeeds. It displays the new balance and offers a
 * receipt view, an email or SMS receipt, or no receipt. Transaction must be set before the view
 * loads, since ViewLoaded reads its balance; AddCreditProcessingViewModel sets it before opening
 * this screen. While loaded, the screen listens for DialogTimeoutMessage, and a timeout closes the
 * dialog and completes the session's stored-value activity. Each receipt choice gives the
 * transaction to the target view model through the service container, then opens that screen with
 * a DialogWindowMessage.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class AddCreditSuccessViewModel : ObservableObject
    {
        #region Private Declarations

        private ISessionService sessionService;
        private IStoredValueActivity storedValueActivity;
        private string addCreditReceiptText;
        private ILanguageService languageService;
        private IConfigurationService configuration;
        private string _yesText;
        private string _noText;
        private string _emailText;
        private string _sendSMSText;
        private string _currentBalanceText;
        private string _askReceiptText;
        private int displayReceiptTimeout;

        #endregion

        #region Public Properties
        public ICommand ViewLoadedCommand { get; private set; }

        public ICommand ViewUnloadedCommand { get; private set; }

        public ICommand YesCommand { get; private set; }

        public ICommand NoCommand { get; private set; }

        public ICommand EmailCommand { get; private set; }

        public ICommand SMSCommand { get; private set; }

        public string AddCreditReceiptText
        {
            get { return addCreditReceiptText; }
            set
            {
                addCreditReceiptText = value;
                OnPropertyChanged("AddCreditReceiptText");
            }
        }

        public string YesText
        {
            get { return _yesText; }
            set
            {
                _yesText = value;
                OnPropertyChanged("YesText");
            }
        }

        public string NoText
        {
            get { return _noText; }
            set
            {
                _noText = value;
                OnPropertyChanged("NoText");
            }
        }

        public string EmailText
        {
            get { return _emailText; }
            set
            {
                _emailText = value;
                OnPropertyChanged("EmailText");
            }
        }

        public string SendSMSText
        {
            get { return _sendSMSText; }
            set
            {
                _sendSMSText = value;
                OnPropertyChanged("SendSMSText");
            }
        }

        public string CurrentBalanceText
        {
            get { return _currentBalanceText; }
            set
            {
                _currentBalanceText = value;
                OnPropertyChanged("CurrentBalanceText");
            }
        }

        public string AskReceiptText
        {
            get { return _askReceiptText; }
            set
            {
                _askReceiptText = value;
                OnPropertyChanged("AskReceiptText");
            }
        }
        /// <summary>
        /// Yes, Email and SMS each pass this on to the receipt screen they open.
        /// </summary>
        public TransactionData Transaction { get; set; }

        #endregion

        #region Constructors
        public AddCreditSuccessViewModel(ISessionService sessionService, ILanguageService lngSvc, IConfigurationService configuration)
        {
            this.sessionService = sessionService;
            languageService = lngSvc;
            this.configuration = configuration;
            this.ViewLoadedCommand = new RelayCommand(ViewLoaded);
            this.ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            this.YesCommand = new RelayCommand(Yes);
            this.NoCommand = new RelayCommand(No);
            EmailCommand = new RelayCommand(Email);
            SMSCommand = new RelayCommand(SMS);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// On unload, the receipt text is reset by formatting ADD_CASH_RECEIPT with zero as
        /// currency, e.g. $0.00. The timeout registration is then dropped so this instance stops
        /// reacting.
        /// </summary>
        private void ViewUnloaded()
        {
            var text = languageService.GetValue("ADD_CASH_RECEIPT");
            decimal dollarAmount = 0.0m;
            AddCreditReceiptText = string.Format(text, dollarAmount.ToString("c"));
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
        }

        private void ViewLoaded()
        {
            AddCreditReceiptText = string.Format(languageService.GetValue("ADD_CASH_RECEIPT"));
            // The balance is shown in the current culture's currency format.
            CurrentBalanceText = Transaction.StoredValueInfo.Balance.ToString("c");
            AskReceiptText = string.Format(languageService.GetValue("ASK_RECEIPT"));
            // Registered on each load and removed on unload, so a timeout is handled only while
            // this screen is shown.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => DialogTimedOut(m));
            displayReceiptTimeout = configuration.GetValue(SettingNames.DISPLAYRECEIPTTIMEOUT, 5);
            // Same floor as on the processing screen: values under 5 seconds become 5.
            displayReceiptTimeout = displayReceiptTimeout >= 5 ? displayReceiptTimeout : 5;
            YesText = languageService.GetValue("YES");

            // If the application resources hold an entry keyed NO, its text is used as the
            // language key; otherwise the key NO itself is looked up.
            string noGetValue = Application.Current.Resources["NO"] != null ? Application.Current.Resources["NO"].ToString() : "NO";
            NoText = languageService.GetValue(noGetValue);
            EmailText = languageService.GetValue("EMAIL");
            SendSMSText = languageService.GetValue("SEND_TEXT_MESSAGE");
        }

        private void Yes()
        {
            // The checkout success view model gets the transaction so the receipt screen can show
            // it. That screen then opens with a ReceiptDisplay timeout of displayReceiptTimeout
            // seconds, given in milliseconds.
            App.Current.Services.GetService<CheckoutSuccessViewModel>().SetTransaction(Transaction);

            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = typeof(CheckoutSuccessReceiptControl),
                DialogTimeout = new DialogTimeoutMessage { Name = "ReceiptDisplay", Timeout = displayReceiptTimeout * 1000 },
                Notification = "ReceiptDisplay"
            }) ;
        }

        private void No()
        {
            // Declining a receipt opens no dialog here; it fetches the session's stored-value
            // activity and calls GetInfo on it with true.
            IStoredValueActivity GetManageStoredValueActivity()
            {
                return sessionService.GetActivity<IStoredValueActivity>(true);
                
            }
            GetManageStoredValueActivity().GetInfo(true);
        }

        private void DialogTimedOut(DialogTimeoutMessage obj)
        {
            // A message with no control type and this notification tells the receiver to leave the
            // receipt dialog; the stored-value activity is then completed in the session.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { UserControlType = null, Notification = "ExitCreditReloadReceipt" });
            var manageActivity = sessionService.GetActivity<IStoredValueActivity>(true);
            sessionService.Complete(manageActivity );
        }

        private void Email()
        {
            App.Current.Services.GetService<ReceiptEmailViewModel>().Transaction = Transaction;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = typeof(ReceiptEmailControl),
                Notification = "EmailReceipt"
            });
        }

        private void SMS()
        {
            App.Current.Services.GetService<ReceiptSMSViewModel>().Transaction = Transaction;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = typeof(ReceiptSMSControl),
                Notification = "SMSReceipt"
            });
        }

        #endregion
    }
}
