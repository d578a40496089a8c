using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Language;

namespace Ui.Kiosk
{
    /// <summary>
    /// Receipt email validation failed dialog.
    /// </summary>
    public class ReceiptEmailValidationFailedViewModel : ObservableObject
    {
        #region Commands

        /// <summary>
        /// View loaded command.
        /// </summary>
        public ICommand ViewLoadedCommand { get; private set; }

        /// <summary>
        /// View unloaded command.
        /// </summary>
        public ICommand ViewUnloadedCommand { get; private set; }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current view to return to.
        /// </summary>
        public Type ReturnType
        {
            get;
            set;
        }
        private string email;
        /// <summary>
        /// ReceiptEmailValidationFailed Email Address
        /// </summary>
        public string Email {
            get => email;

            set {
                email = value;
                OnPropertyChanged(nameof(Email));
            }
        }//end Email

        private string _emailFailedText;
        /// <summary>
        /// Text for email validation failed.
        /// </summary>
        public string EmailFailedText
        {
            get => _emailFailedText;
            set
            {
                _emailFailedText = value;
                OnPropertyChanged(nameof(EmailFailedText));
            }
        }//end EmailFailedText

        #endregion

        readonly ILanguageService languageService;

        /// <summary>
        /// RecieptEmailValidationFailedViewModel Constructor
        /// </summary>
        /// <param name="lngSvc"></param>
        public ReceiptEmailValidationFailedViewModel(ILanguageService lngSvc)
        {
            languageService = lngSvc;

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewLoaded()
        {
            EmailFailedText = languageService.GetValue("EMAIL_VALIDATION_FAILED");
            // Registration lasts only while the view is loaded, because ViewUnloaded removes it.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => { DialogueTimedOut(m); });
        }//end ViewLoaded

        private void ViewUnloaded()
        {
            // Without this, an unloaded dialog would still answer timeouts and send a return
            // message.
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            // This clears the return target so a reused instance does not navigate to a stale
            // view.
            ReturnType = null;
        }//end ViewUnloaded

        /// <summary>
        /// On DialogueTimedOut it returns to AdminMenu
        /// </summary>
        public void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            // Invoke runs the send on the UI thread and blocks the sender until it finishes.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The registration stays active after sending, so repeated timeouts resend until
                // the view unloads.
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = ReturnType,
                    Notification = "ReturnToAdminMenu"
                });
            });
        }//end DialogueTimedOut
    }//end ReceiptEmailValidationFailedViewModel
}//end namespace
