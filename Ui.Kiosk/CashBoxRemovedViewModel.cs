/*
 * Backs the dialog shown when the cash box has been removed. Its header, info and button texts are
 * loaded from the language service when the view loads. Cancel closes the dialog through the
 * messenger. Retry calls the operator menu view model to send the collections again. No event
 * subscriptions are made, so unloading has nothing to undo.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.Language;
using Service.Session;
using System.Windows;
using System.Windows.Input;


namespace Ui.Kiosk
{
    public class CashBoxRemovedViewModel : ObservableObject
    {
        private string cashBoxRemovedHeaderText;
        public string CashBoxRemovedHeaderText
        {
            get { return cashBoxRemovedHeaderText; }
            set
            {
                cashBoxRemovedHeaderText = value;
                OnPropertyChanged("CashBoxRemovedHeaderText");
            }
        }

        private string cashBoxRemovedInfoText;
        public string CashBoxRemovedInfoText
        {
            get { return cashBoxRemovedInfoText; }
            set
            {
                cashBoxRemovedInfoText = value;
                OnPropertyChanged("CashBoxRemovedInfoText");
            }
        }

        private string yesText;
        public string YesText
        {
            get { return yesText; }
            set
            {
                yesText = value;
                OnPropertyChanged("YesText");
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
                

        /// <summary>
        /// The commands have public setters, but the constructor assigns every one of them, and the
        /// view binds to these instances.
        /// </summary>
        public ICommand RetryCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand ViewLoadedCommand { get; set; }

        public ICommand ViewUnloadedCommand { get; set; }

        ISessionService sessionService;
        ILanguageService languageService;

        public CashBoxRemovedViewModel(ISessionService sessionService, ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            this.languageService = lngSvc;

            CancelCommand = new RelayCommand(Cancel);
            RetryCommand = new RelayCommand(Retry);

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }
        private void ViewLoaded()
        {
            // Texts are read on each load, so the dialog reflects the current language whenever it
            // reappears.
            CashBoxRemovedHeaderText = languageService.GetValue("CASH_BOX_REMOVED");
            CashBoxRemovedInfoText = languageService.GetValue("CASH_BOX_REMOVED_INFO");
            YesText = languageService.GetValue("YES");
            CancelText = languageService.GetValue("CANCEL");
        }
        private void ViewUnloaded()
        {
        }

        private void Cancel()
        {
            // The null control type with the CloseDialog notification tells the dialog host to
            // dismiss the dialog rather than swap its content.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = null,
                Notification = "CloseDialog"
            });
        }

        private void Retry()
        {
            // The operator menu view model is resolved from the application's container and
            // SendCollections is called on the UI thread. Whether that call reuses the instance
            // behind the open menu depends on how the container registers it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var vm = App.Current.Services.GetService<OperatorMenuViewModel>();
                vm.SendCollections();
            });
        }
    }
}
