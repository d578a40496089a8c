/*
 * Backs the logged-out screen. On load it shows the localized logout message, and its login
 * command requests a dialog hosting AdminLoginControl, with a DialogTimeoutMessage of Timeout
 * 20000 attached for whichever receiver opens the dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Language;
using System;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class AdminLogOutViewModel : ObservableObject
    {
        private string _messageText;
        private ILanguageService languageService;
        public ICommand LoginCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public string MessageText
        {
            get => _messageText;
            set
            {
                _messageText = value;
                OnPropertyChanged(nameof(MessageText));
            }         
        }

        public AdminLogOutViewModel(ILanguageService lngSvc)
        {
            languageService = lngSvc;
            LoginCommand = new RelayCommand(Login);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }
        private void ViewLoaded()
        {
            MessageText = languageService.GetValue("LOGOUT_MESSAGE");
        }

        /// <summary>
        /// Nothing is subscribed or cached on load, so there is nothing to release here.
        /// </summary>
        private void ViewUnloaded()
        {
        }
        private void Login()
        {
            // The timeout value is interpreted by the receiver of the DialogWindowMessage. It is
            // the same figure ClearDBContent uses for its processing dialog.
            DialogTimeoutMessage dialogTimeout = new DialogTimeoutMessage()
            {
                Timeout = 20000,
            };
            DialogWindowMessage dialogWindowMessage = new DialogWindowMessage()
            {
                UserControlType = typeof(AdminLoginControl),
                DialogTimeout = dialogTimeout,
                Notification = "OpenAdminMenu"
            };
            WeakReferenceMessenger.Default.Send<DialogWindowMessage>(dialogWindowMessage);
        }
    }
}
