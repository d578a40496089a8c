/*
 * Backs the dialog shown when a stored-value account fails to load: it fetches the failure and
 * cancel captions in the current language each time the view loads. Cancel replaces the dialog
 * content with the stored-value user-input control through a DialogWindowMessage. That message is
 * sent inside Dispatcher.Invoke, so the send runs on the UI thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Language;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    internal class UserAccountFailureViewModel : ObservableObject
    {
        private ILanguageService languageService;
        public ICommand CancelCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        private string _svLoadFailText;
        public string SVLoadFailText
        {
            get { return _svLoadFailText; }
            set { _svLoadFailText = value; OnPropertyChanged("SVLoadFailText"); }
        }
        private string _cancelText;
        public string CancelText
        {
            get { return _cancelText; }
            set { _cancelText = value; OnPropertyChanged("CancelText"); }
        }
        public UserAccountFailureViewModel(ILanguageService lngSvc)
        {
            this.languageService = lngSvc;

            // Uses the generic RelayCommand so the view can pass a command parameter; Cancel
            // ignores it.
            CancelCommand = new RelayCommand<object>(Cancel);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        /// <summary>
        /// Captions are read at load time rather than in the constructor, so a language change made
        /// while the view was hidden shows up the next time it is displayed.
        /// </summary>
        private void ViewLoaded()
        {
            SVLoadFailText = languageService.GetValue("STORED_VALUE_ACCOUNT_LOAD_FAILURE");
            CancelText = languageService.GetValue("CANCEL");
        }
        private void ViewUnloaded()
        {

        }
        private void Cancel(object obj)
        {
            // Invoke blocks the calling thread until the send finishes on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(StoredValueManageUserInputControl),
                    Notification = "StoredValueManageUserInput"
                });
            });
        }
    }
}
