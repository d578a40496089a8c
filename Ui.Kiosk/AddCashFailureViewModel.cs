/*
 * Backs the dialog shown when adding cash fails. The message and button texts are filled from the
 * language service when the view loads. Cancel returns to the stored-value activity by asking it
 * to refresh its info on the UI thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Service.Language;
using Service.Session;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class AddCashFailureViewModel : ObservableObject
    {
        public ICommand CancelCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        private string addCashFailureText;
        public string AddCashFailureText
        {
            get { return addCashFailureText; }
            set
            {
                addCashFailureText = value;
                OnPropertyChanged("AddCashFailureText");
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


        ISessionService sessionService;
        Service.Language.ILanguageService languageService;

        public AddCashFailureViewModel(ISessionService sessionService, ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            this.languageService = lngSvc;

            CancelCommand = new RelayCommand<object>(Cancel);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewLoaded()
        {
            // Texts are resolved on each load, so they follow the language that is current when
            // the dialog appears.
            AddCashFailureText = languageService.GetValue("ADD_CASH_FAILURE");
            CancelText = languageService.GetValue("CANCEL");
        }

        private void ViewUnloaded()
        {
        }

        /// <summary>
        /// The command parameter is ignored. The stored-value activity comes from the session
        /// service, and GetInfo(true) is called on it on the dispatcher.
        /// </summary>
        private void Cancel(object obj)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var vm = sessionService.GetActivity<IStoredValueActivity>(true);
                vm.GetInfo(true);
            });
        }
    }
}
