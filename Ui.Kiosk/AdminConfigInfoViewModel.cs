/*
 * Backs an administrative information dialog with a message and an OK button. ViewLoaded localises
 * only the button text. OK sends a dialog message with no control type and the "OK" notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModel;
using Service.Device;
using Service.Language;
using Service.Configuration;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace Ui.Kiosk
{
    class AdminConfigInfoViewModel : ObservableObject
    {
        public ICommand OKCommand { get; private set; }

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        /// <summary>
        /// Nothing in this class assigns the message, so whoever shows the dialog has to set it
        /// first.
        /// </summary>
        private string _infoMessage;
        public string InfoMessage
        {
            get { return _infoMessage; }
            set { _infoMessage = value; OnPropertyChanged(nameof(InfoMessage)); }
        }

        private string _okText;
        public string OKText
        {
            get { return _okText; }
            set { _okText = value; OnPropertyChanged(nameof(OKText)); }
        }

        private ILanguageService languageService;

        public AdminConfigInfoViewModel(ILanguageService lngSvc)
        {
            languageService = lngSvc;

            OKCommand = new RelayCommand(OK);

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewLoaded()
        {
            // Only the button label is localised; InfoMessage is shown as given.
            OKText = languageService.GetValue("OK");
        }

        /// <summary>
        /// Holds no per-display state, so there is nothing to reset.
        /// </summary>
        private void ViewUnloaded()
        {
        }

        private void OK()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = null,
                Notification = "OK"
            });
        }
    }
}
