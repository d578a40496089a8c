/*
 * Backs the generic checkout-failure dialog with OK and Cancel buttons. ViewLoaded fills the
 * message and button captions from the language service, and ViewUnloaded does nothing, so the
 * texts stay until the next load. OK only reports "OK" to the dialog host through the messenger.
 * Cancel first resets all session activities and then reports "Cancel".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class CheckoutFailureViewModel : ObservableObject
    {
        private string checkoutFailureMessage;
        private string _cancelText;
        private string _okText;

        private readonly ILanguageService languageService;
        private readonly ISessionService sessionService;
        public ICommand OKCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public string CheckoutFailureMessage
        {
            get => checkoutFailureMessage;
            set
            {
                checkoutFailureMessage = value;
                OnPropertyChanged(nameof(CheckoutFailureMessage));
            }
        }

        public string CancelText { get => _cancelText;
            set
            {
                _cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }

        public string OKText { get => _okText;
            set
            {
                _okText = value;
                OnPropertyChanged(nameof(OKText));
            }
        }

        public CheckoutFailureViewModel(
            ISessionService sessionService,
            ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            languageService = lngSvc;
            OKCommand = new RelayCommand(OK);
            CancelCommand = new RelayCommand(Cancel);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewLoaded()
        {
            // The format receives two arguments, both line breaks, for placeholders {0} and {1}.
            CheckoutFailureMessage = string.Format(languageService.GetValue("CHECKOUT_FAILURE"), Environment.NewLine, Environment.NewLine);
            CancelText = languageService.GetValue("CANCEL");
            OKText = languageService.GetValue("OK");
        }

        private void ViewUnloaded()
        {
        }

        /// <summary>
        /// Leaves session state untouched, unlike Cancel.
        /// </summary>
        private void OK()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                Notification = "OK"
            });
        }

        private void Cancel()
        {
            // The reset happens before the message is sent, so whatever reacts to "Cancel" already
            // sees the session's activities reset.
            sessionService.ResetActivities();
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                Notification = "Cancel"
            });
        }
    }
}
