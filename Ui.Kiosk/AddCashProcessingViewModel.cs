/*
 * Backs the "processing cash reload" dialog and turns the reload outcome into navigation. Loading
 * the view fetches the cash-reload activity from the session, hooks its success and failure
 * events, and registers for the dialog timeout message. Success or timeout returns to the
 * stored-value activity's info, and a timeout first marks the reload activity offline. Failure
 * asks the dialog host to show the add-cash failure control. Unloading detaches the same handlers,
 * so the view has to load before it unloads.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class AddCashProcessingViewModel : ObservableObject
    {
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        private string _processingText;

        public string ProcessingText
        {
            get { return _processingText; }
            set
            {
                _processingText = value;
                OnPropertyChanged("ProcessingText");
            }
        }

        /// <summary>
        /// Assigned only in ViewLoaded. ViewUnloaded dereferences it, so that method depends on a
        /// prior load.
        /// </summary>
        IStoredValueCashReloadActivity storedValueCashReloadActivity;
        ISessionService sessionService;
        ILanguageService languageService;

        public AddCashProcessingViewModel(ISessionService sessionService, ILanguageService lngSvc)
        {
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);

            this.sessionService = sessionService;
            this.languageService = lngSvc;

        }

        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);

            storedValueCashReloadActivity.CashReloadSuccess -= StoredValueCashReloadActivity_CashReloadSuccess;
            storedValueCashReloadActivity.CashReloadFailure -= StoredValueCashReloadActivity_CashReloadFailure;
        }

        private void ViewLoaded()
        {
            // Each registration is paired with the Unregister in ViewUnloaded. A second Register
            // for the same recipient without one would throw.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => DialogueTimedOut(m));

            storedValueCashReloadActivity = sessionService.GetActivity<IStoredValueCashReloadActivity>(true);
            storedValueCashReloadActivity.CashReloadSuccess += StoredValueCashReloadActivity_CashReloadSuccess;
            storedValueCashReloadActivity.CashReloadFailure += StoredValueCashReloadActivity_CashReloadFailure;

            ProcessingText = languageService.GetValue("PROCESSING_CASH_RELOAD_TRANSACTION");
        }

        private void StoredValueCashReloadActivity_CashReloadFailure(object sender, TransactionData e)
        {
            // The event handlers marshal onto the dispatcher before sending UI messages or
            // changing activities.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Swaps the dialog content to the failure control, whose Cancel then returns to
                // the stored-value info.
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(AddCashFailureControl),
                    Notification = "AddCashFailure"
                });
            });
        }

        private void StoredValueCashReloadActivity_CashReloadSuccess(object sender, TransactionData e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var vm = sessionService.GetActivity<IStoredValueActivity>(true);
                vm.GetInfo(true);
            });
        }

        private void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The reload activity is marked offline before navigating away, so a timed-out
                // transaction is not left pending as online.
                storedValueCashReloadActivity.SetOffline();
                var vm = sessionService.GetActivity<IStoredValueActivity>(true);
                vm.GetInfo(true);
            });
        }
    }
}
