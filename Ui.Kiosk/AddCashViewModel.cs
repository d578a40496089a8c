/*
 * Drives the screen where a customer feeds in cash to reload a stored-value card. When the view
 * loads, it fills three display messages and takes the cash reload activity from the session
 * service. It then hands that activity the transaction, subscribes to its BillInserted event and
 * starts the reload. Each inserted bill refreshes the running total and the new balance on the UI
 * thread. Done picks the next dialog by whether any cash was taken, then ends the reload.
 * InfoTransaction must be set before the view loads, because ViewLoaded reads its balance and
 * passes it to the activity.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class AddCashViewModel : ObservableObject
    {
        #region Private Declarations
        private ISessionService sessionService;
        private ICreditHandlerService creditHandlerService;
        /// <summary>
        /// Set in ViewLoaded and used by ViewUnloaded and Done, so those two assume the view has
        /// already loaded.
        /// </summary>
        private IStoredValueCashReloadActivity storedValueCashReloadActivity;
        private string _addCashMessage;
        private string _addCashMessage1;
        private string _addCashMessage2;
        private string _doneText;
        private ILanguageService languageService;
        #endregion

        #region Public Properties

        public ICommand DoneCommand { get; private set; }

        public ICommand ViewLoadedCommand { get; private set; }

        public ICommand ViewUnloadedCommand { get; private set; }

        /// <summary>
        /// Set by the caller before the view loads; it supplies the starting balance and is handed
        /// to the reload activity.
        /// </summary>
        public TransactionData InfoTransaction { get; set; }

        public string AddCashMessage
        {
            get { return _addCashMessage; }
            set
            {
                _addCashMessage = value;
                OnPropertyChanged("AddCashMessage");
            }
        }

        public string AddCashMessage1
        {
            get { return _addCashMessage1; }
            set
            {
                _addCashMessage1 = value;
                OnPropertyChanged("AddCashMessage1");
            }
        }

        public string AddCashMessage2
        {
            get { return _addCashMessage2; }
            set
            {
                _addCashMessage2 = value;
                OnPropertyChanged("AddCashMessage2");
            }
        }

        public string DoneText
        {
            get { return _doneText; }
            set
            {
                _doneText = value;
                OnPropertyChanged("DoneText");
            }
        }

        #endregion

        #region Constructror
        public AddCashViewModel(ISessionService sessionService, ICreditHandlerService creditHandler, ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            creditHandlerService = creditHandler;
            languageService = lngSvc;
            this.DoneCommand = new RelayCommand(Done);
            this.ViewLoadedCommand = new RelayCommand(ViewLoaded);
            this.ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }
        #endregion

        #region Private Methods
        private void ViewLoaded()
        {
            // The stored-value name and a line break are passed as format arguments, so the
            // language text decides where the break falls.
            AddCashMessage = string.Format(languageService.GetValue("STORED_VALUE_CARD_ADD_CASH"), creditHandlerService.GetStoredValueName(), Environment.NewLine);
            // Nothing has been inserted yet, so the amount starts at zero in the current culture's
            // currency format, e.g. $0.00 in en-US.
            AddCashMessage1 = string.Format(languageService.GetValue("STORED_VALUE_CARD_ADD_CASH1"), 0.ToString("c"));
            AddCashMessage2 = string.Format(languageService.GetValue("STORED_VALUE_CARD_ADD_CASH2"), InfoTransaction.StoredValueInfo.Balance.ToString("c"));
            DoneText = languageService.GetValue("DONE");
            storedValueCashReloadActivity = sessionService.GetActivity<IStoredValueCashReloadActivity>(true);
            storedValueCashReloadActivity.SetInfoTransaction(InfoTransaction);
            // The handler is attached before Reload is called, so a bill reported once the reload
            // starts still updates the screen.
            storedValueCashReloadActivity.BillInserted += StoredValueCashReloadActivity_BillInserted;
            storedValueCashReloadActivity.Reload();
        }

        private void ViewUnloaded()
        {
            // Clears the texts so a later visit does not briefly show old amounts, and detaches
            // the handler so the activity no longer calls into this view model.
            AddCashMessage = AddCashMessage1 = AddCashMessage2 = string.Empty;
            storedValueCashReloadActivity.BillInserted -= StoredValueCashReloadActivity_BillInserted;
        }

        private void StoredValueCashReloadActivity_BillInserted(object sender, TransactionData e)
        {
            // The updates run through the dispatcher so the bound properties are set on the UI
            // thread, whatever thread raises the event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                AddCashMessage = string.Format(languageService.GetValue("STORED_VALUE_CARD_ADD_CASH"), creditHandlerService.GetStoredValueName(), Environment.NewLine);
                // The amount line shows the activity's running total, while the balance comes from
                // the transaction carried by the event; e.g. a total of 20 and a balance of 35
                // show as $20.00 and $35.00.
                AddCashMessage1 = string.Format(languageService.GetValue("STORED_VALUE_CARD_ADD_CASH1"), storedValueCashReloadActivity.GetTotalReloadAmount().ToString("c"));
                AddCashMessage2 = string.Format(languageService.GetValue("STORED_VALUE_CARD_ADD_CASH2"), e.StoredValueInfo.Balance.ToString("c"));
            });
        }

        private void Done()
        {
            // If any cash was taken (total above zero), the processing dialog opens with a 5000 ms
            // timeout; otherwise the customer returns to the account screen with a 10000 ms
            // timeout.
            if (storedValueCashReloadActivity.GetTotalReloadAmount() > 0M)
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(AddCashProcessingControl),
                    DialogTimeout = new DialogTimeoutMessage { Timeout = 5000 },
                    Notification = "AddCashProcessing"
                });
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(UserAccountControl),
                    DialogTimeout = new DialogTimeoutMessage { Timeout = 10000 },
                    Notification = "ManageAccount"
                });
            }

            // The reload is ended after the message is sent, in both branches.
            storedValueCashReloadActivity.EndReload();
        }
        #endregion
    }
}
