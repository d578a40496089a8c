using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.CreditHandler;
using Service.Language;
using Service.Session;

namespace Ui.Kiosk {
    /// <summary>
    /// ReceiptEmailSentSuccessfullyViewModel
    /// </summary>
    internal class ReceiptEmailSentSuccessfullyViewModel : ObservableObject {
        #region Commands

        /// <summary>Gets the view loaded command.</summary>
        public ICommand ViewLoadedCommand { get; private set; }

        /// <summary>Gets the view unloaded command.</summary>
        public ICommand ViewUnloadedCommand { get; private set; }
        #endregion

        #region Properties

        private Type returnType;
        /// <summary>Gets or sets the current view to return to.</summary>
        public Type ReturnType {
            get => returnType;
            set {
                returnType = value;
                OnPropertyChanged(nameof(ReturnType));
            }
        }

        private string _emailSentText;
        /// <summary>
        /// Text for email sent successfully.
        /// </summary>
        public string EmailSentText {
            get => _emailSentText;
            set {
                _emailSentText = value;
                OnPropertyChanged(nameof(EmailSentText));
            }
        }//end EmailSentText
        
        private readonly ILanguageService languageService;
        private readonly ISessionService sessionService;
        #endregion

        /// <summary>
        /// flag to check if it is from auto receipt.
        /// </summary>
        public bool isAutoMessage;
        /// <summary>
        /// TransactionData to get transaction information.
        /// </summary>
        public TransactionData transaction;

        /// <summary>
        /// Both caller-set fields, isAutoMessage and transaction, must be set before the view
        /// loads, because ViewLoaded reads them.
        /// </summary>
        public ReceiptEmailSentSuccessfullyViewModel(ILanguageService lngSvc, ISessionService sessionService) {
            languageService = lngSvc;
            this.sessionService = sessionService;

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewUnloaded() { 
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            // These are reset so a later showing of this dialog starts with generic text and no
            // return target unless the caller sets them again.
            ReturnType = null;
            isAutoMessage = false;
        }

        private void ViewLoaded() {

            if (isAutoMessage) {
                // The AUTO_RECEIPT text is a format string, so the email fills its first
                // placeholder. This branch needs transaction and its StoredValueInfo to be
                // non-null.
                EmailSentText = string.Format(languageService.GetValue("AUTO_RECEIPT"), transaction.StoredValueInfo.Email);
            } else {
                EmailSentText = languageService.GetValue("EMAIL_SENT_SUCCESSFULLY");
            }
            // This is paired with the Unregister in ViewUnloaded, so each load leaves one active
            // timeout registration.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => { DialogueTimedOut(m); });

        } //end ViewLoaded

        /// <summary>
        /// On DialogueTimedOut it returns to AdminMenu
        /// </summary>
        public void DialogueTimedOut(DialogTimeoutMessage msg) {
            // Invoke runs the body on the UI thread and blocks the sender until it finishes.
            System.Windows.Application.Current.Dispatcher.Invoke(() => {
                // This reads the backing field. Returning to UserAccountControl only refreshes the
                // stored value info, and the timeout registration stays active.
                if(returnType == typeof(UserAccountControl)) {
                    sessionService.GetActivity<IStoredValueActivity>(true).GetInfo(true);
                } else {
                    // unregister dialog timeout message to avoid redundant timeout event timer start. 
                    WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage {
                        UserControlType = ReturnType,
                        Notification = "ReturnToAdminMenu"
                    });
                }

            });
        }//end DialogueTimedOut
    }//end ReceiptEmailSentSuccessfullyViewModel
}//end namespace
