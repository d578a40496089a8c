/*
 * View model for a dialog that asks the operator to confirm a restart. On load it fills the
 * localized texts and subscribes to dialog timeouts, so a timeout behaves like Cancel. On unload
 * it drops that subscription. Yes starts the application's Reboot on a background task, and Cancel
 * asks for the dialog to close.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Alert;
using Service.Language;
using System.Threading.Tasks;
using Service.Device;

namespace Ui.Kiosk
{
    public class RestartConfirmationViewModel : ObservableObject
    {
        private string _message;
        private string _yesText;
        private string _cancelText;

        private ILanguageService languageService;

        public ICommand YesCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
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
        public string CancelText
        {
            get { return _cancelText; }
            set
            {
                _cancelText = value;
                OnPropertyChanged("CancelText");
            }
        }

        public RestartConfirmationViewModel(ILanguageService lngSvc)
        {
            languageService = lngSvc;
            YesCommand = new RelayCommand(Yes);
            CancelCommand = new RelayCommand(Cancel);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewUnloaded()
        {
            // Pairs with the Register call in ViewLoaded. WeakReferenceMessenger throws if the
            // same recipient registers twice for one message type, so this must run before the
            // view loads again.
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
        }

        private void ViewLoaded()
        {
            Message = languageService.GetValue("RESTART_CONFIRMATION");
            YesText = languageService.GetValue("YES");
            CancelText = languageService.GetValue("CANCEL");
            // A DialogTimeoutMessage while the dialog is loaded is handled exactly as if Cancel
            // were pressed.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => Cancel());
        }

        private void Cancel()
        {
            // Closes the dialog through the messenger with the "CloseDialogue" notification and
            // does nothing else, so no reboot happens.
            WeakReferenceMessenger.Default.Send<DialogWindowMessage>(new DialogWindowMessage() { UserControlType = null, Notification = "CloseDialogue" });
        }

        private void Yes()
        {
            // Reboot runs on a thread-pool task, so the command returns at once and the UI thread
            // is not held while rebooting. The dialog is not closed here.
            Task.Factory.StartNew(() =>
            {
                ((App)System.Windows.Application.Current).Reboot();
            });
        }
    }
}
