/*
 * Backs the dialog shown when adding credit fails, offering retry or cancel. ViewLoaded fills the
 * three texts from the language service. Cancel sends a message that opens the account screen with
 * a 10-second timeout. Retry sends one that returns to the present-card screen with no timeout
 * set. Screens change only through DialogWindowMessage sent on the weak-reference messenger, and
 * the receiver swaps the view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Language;
using Service.Session;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class AddCreditFailureViewModel : ObservableObject
    {
        #region Private Declarations
        private ISessionService sessionService;
        private ILanguageService languageService;
        private string _addCreditFailureText;
        private string _retryText;
        private string _cancelText;
        #endregion

        #region Public Properties

        public ICommand RetryCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand ViewLoadedCommand { get; set; }

        public ICommand ViewUnloadedCommand { get; set; }

        public string AddCreditFailureText
        {
            get { return _addCreditFailureText; }
            set
            {
                _addCreditFailureText = value;
                OnPropertyChanged("AddCreditFailureText");
            }
        }


        public string RetryText
        {
            get { return _retryText; }
            set
            {
                _retryText = value;
                OnPropertyChanged("RetryText");
            }
        }

        public string CancelText
        {
            get { return _cancelText; }
            set
            {
                _cancelText = value;
                OnPropertyChanged("CancelText");
            }
        }

        #endregion

        #region Constructor
        public AddCreditFailureViewModel(ISessionService sessionService, ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            languageService = lngSvc;
            CancelCommand = new RelayCommand(Cancel);
            RetryCommand = new RelayCommand(Retry);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Texts are fetched each time the view loads rather than once in the constructor, so a
        /// language change between visits shows up.
        /// </summary>
        private void ViewLoaded()
        {
            AddCreditFailureText = languageService.GetValue("ADD_CREDIT_FAILURE");
            RetryText = languageService.GetValue("RETRY");
            CancelText = languageService.GetValue("CANCEL");
        }

        /// <summary>
        /// ViewLoaded subscribes to nothing, so there is nothing to release here.
        /// </summary>
        private void ViewUnloaded()
        {
        }

        private void Cancel()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = typeof(UserAccountControl),
                DialogTimeout = new DialogTimeoutMessage { Timeout = 10000 },
                Notification = "Cancel"
            });
        }

        private void Retry()
        {
           // The send runs through the dispatcher, so any receiver that touches the UI handles the
           // message on the UI thread.
           Application.Current.Dispatcher.Invoke(() =>
            { 
            // Unlike Cancel, this message carries no DialogTimeout.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = typeof(AddCreditPresentCardControl),
                Notification = "AddCreditFailureControl"
            });
           });
        }


        #endregion
    }
}
