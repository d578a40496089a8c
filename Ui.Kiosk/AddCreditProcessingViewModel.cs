/*
 * Runs the wait screen while a card credit reload is processed, then routes to the next dialog by
 * the outcome. ViewLoaded registers for DialogTimeoutMessage, takes the credit reload activity
 * from the session, subscribes to its success and failure events and starts the reload;
 * ViewUnloaded undoes the registration and the subscriptions. On success the transaction goes to
 * AddCreditSuccessViewModel, and then either an SMS or email receipt is queued or the success
 * dialog opens. On failure the failure dialog opens. If a dialog timeout message arrives, the
 * transaction is either completed offline or marked timed out.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Input;
using Service.Configuration;
using Service.Configuration.Enums;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Ui.Kiosk
{
    public class AddCreditProcessingViewModel : ObservableObject
    {
        #region Private Declarations
        private ISessionService sessionService;
        private ICreditHandlerService creditHandlerService;
        private IStoredValueCreditReloadActivity storedValueCreditReloadActivity;
        private ILanguageService languageService;
        private  IConfigurationService config;
        private IEquipmentRepository equipmentRepository;
        /// <summary>
        /// Seconds to show the receipt screen, read from configuration on each load with a floor of
        /// 5; it is multiplied by 1000 wherever a timeout in milliseconds is needed.
        /// </summary>
        private int displayReceiptTimeout;
        /// <summary>
        /// The validators are created once and reused for every receipt address check.
        /// </summary>
        private PhoneAttribute phoneNumberValidator;
        private EmailAddressAttribute emailValidator;
        private string _processingCreditText;
        #endregion

        #region Public Properties
        public ICommand ViewLoadedCommand { get; private set; }

        public ICommand ViewUnloadedCommand { get; private set; }

        public string ProcessingCreditText
        {
            get { return _processingCreditText; }
            set
            {
                _processingCreditText = value;
                OnPropertyChanged("ProcessingCreditText");
            }
        }
        #endregion

        #region Constructor
        public AddCreditProcessingViewModel(ISessionService sessionService, ICreditHandlerService creditHandlerService, ILanguageService languageService, IConfigurationService configurationService,
            IEquipmentRepository equipmentRepository)
        {
            this.sessionService = sessionService;
            this.creditHandlerService = creditHandlerService;
            this.languageService = languageService;
            config = configurationService;
            this.equipmentRepository = equipmentRepository;

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            phoneNumberValidator = new PhoneAttribute();
            emailValidator = new EmailAddressAttribute();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Uses the activity fetched in ViewLoaded, so it must run after a load.
        /// </summary>
        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            storedValueCreditReloadActivity.CreditReloadSuccess -= StoredValueCreditReloadActivity_CreditReloadSuccess;
            storedValueCreditReloadActivity.CreditReloadFailure -= StoredValueCreditReloadActivity_CreditReloadFailure;
        }

        private void ViewLoaded()
        {
            // Registered before the reload starts, so a timeout message reaching this instance is
            // handled by DialogueTimedOut.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => DialogueTimedOut(m));
            storedValueCreditReloadActivity = sessionService.GetActivity<IStoredValueCreditReloadActivity>(true);
            // Both handlers are attached before Reload, so an outcome raised during or right after
            // that call is not missed.
            storedValueCreditReloadActivity.CreditReloadSuccess += StoredValueCreditReloadActivity_CreditReloadSuccess;
            storedValueCreditReloadActivity.CreditReloadFailure += StoredValueCreditReloadActivity_CreditReloadFailure;
            storedValueCreditReloadActivity.Reload();
            // The default is 5 when the setting is absent; values below 5 are raised to 5, e.g. 3
            // becomes 5 and 8 stays 8.
            displayReceiptTimeout = config.GetValue(SettingNames.DISPLAYRECEIPTTIMEOUT, 5);
            displayReceiptTimeout = displayReceiptTimeout >= 5 ? displayReceiptTimeout : 5;
            ProcessingCreditText = languageService.GetValue("PROCESSING_CREDIT_TRANSACTION");
        }

        private void StoredValueCreditReloadActivity_CreditReloadFailure(object sender, TransactionData e)
        {
            // The failure message is sent through the dispatcher because it drives a screen
            // change.
            Application.Current.Dispatcher.Invoke(() =>
            { 
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = typeof(AddCreditFailureControl),
                Notification = "StoredValueManageFail"
            });
            });
        }

        private void StoredValueCreditReloadActivity_CreditReloadSuccess(object sender, TransactionData e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The success view model is fetched from the service container and given this
                // transaction before any dialog opens, so whichever screen follows can show it.
                App.Current.Services.GetService<AddCreditSuccessViewModel>().Transaction = e;
                if (e.StoredValueInfo.isEmailChecked || e.StoredValueInfo.isSMSChecked)
                {
                    // SMS takes precedence: when both boxes are checked, only the SMS path runs.
                    if (e.StoredValueInfo.isSMSChecked)
                    {
                        SendSms(e);
                    }
                    else if (e.StoredValueInfo.isEmailChecked)
                    {
                        SendEmail(e);
                    }
                }
                else
                {
                    // With no automatic receipt chosen, the success dialog stays for
                    // displayReceiptTimeout seconds, e.g. 5 gives 5000 ms.
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                    {
                        UserControlType = typeof(AddCreditSuccessControl),
                        DialogTimeout = new DialogTimeoutMessage {   Timeout = displayReceiptTimeout * 1000},
                        Notification = "AddCreditSuccess"
                    });
                }
            });
        }

        private void SendEmail(TransactionData e)
        {
            var email = e.StoredValueInfo.Email;
            // A non-empty address that passes EmailAddressAttribute queues an email for the
            // transaction and shows the sent dialog for 3000 ms; anything else shows the
            // validation-failed dialog.
            if (!string.IsNullOrEmpty(email) && emailValidator.IsValid(email) && e != null)
            {
                // The message is queued through the equipment repository with the transaction id
                // and sale; empty strings fill its other text fields.
                equipmentRepository.AddMessage(MessageTypes.Email, email, e.TransactionId, string.Empty, e.Sale, string.Empty);
                ReceiptEmailSentSuccessfullyViewModel emailSentViewModel = App.Current.Services.GetService<ReceiptEmailSentSuccessfullyViewModel>();
                emailSentViewModel.transaction = e;
                // Marks the receipt as sent automatically and points the sent screen back to the
                // account screen when it closes.
                emailSentViewModel.isAutoMessage = true;
                emailSentViewModel.ReturnType = typeof(UserAccountControl);
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(ReceiptEmailSentSuccessfullyControl),
                    DialogTimeout = new DialogTimeoutMessage { Timeout = 3000 },
                    Notification = "EmailSent"
                });
            }
            else
            {
                ReceiptEmailValidationFailedViewModel emailValidationFailedViewModel = App.Current.Services.GetService<ReceiptEmailValidationFailedViewModel>();
                // After a rejected address the failed screen is set to return to the email entry
                // screen and is given the rejected address.
                emailValidationFailedViewModel.ReturnType = typeof(ReceiptEmailControl);
                emailValidationFailedViewModel.Email = email;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(ReceiptEmailValidationFailedControl),
                    DialogTimeout = new DialogTimeoutMessage { Timeout = 3000 },
                    Notification = "EmailValidationFailed"
                });
            }
        }

        private void SendSms(TransactionData e)
        {
            var phoneNumber = e.StoredValueInfo.PhoneNumber;
            // The number must pass PhoneAttribute and be at least 10 characters long; a null
            // number fails on length because null compared with 10 is false, and a well-formed
            // 9-character entry also fails.
            if (phoneNumberValidator.IsValid(phoneNumber) && phoneNumber?.Length >= 10 && e != null)
            {
                equipmentRepository.AddMessage(MessageTypes.TextMessage, phoneNumber, e.TransactionId, string.Empty, e.Sale, string.Empty);
                ReceiptSMSSentSuccessfullyViewModel smsSentViewModel = App.Current.Services.GetService<ReceiptSMSSentSuccessfullyViewModel>();
                smsSentViewModel.ReturnType = typeof(UserAccountControl);
                smsSentViewModel.transaction = e;
                smsSentViewModel.isAutoMessage = true;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(ReceiptSMSSentSuccessfullyControl),
                    DialogTimeout = new DialogTimeoutMessage { Timeout = 3000 },
                    Notification = "SMSSent"
                });
            }
            else
            {
                ReceiptSMSValidationFailedViewModel smsValidationFailedViewModel = App.Current.Services.GetService<ReceiptSMSValidationFailedViewModel>();
                smsValidationFailedViewModel.ReturnType = typeof(ReceiptSMSControl);
                smsValidationFailedViewModel.PhoneNumber = phoneNumber;
                // The SMS failure dialog closes after 2000 ms, shorter than the 3000 ms used for a
                // failed email.
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(ReceiptSMSValidationFailedControl),
                    DialogTimeout = new DialogTimeoutMessage { Timeout = 2000 },
                    Notification = "SmsValidationFailed"
                });
            }
        }

        /// <summary>
        /// The message content is not read; receiving any DialogTimeoutMessage while registered
        /// triggers this decision.
        /// </summary>
        private void DialogueTimedOut(DialogTimeoutMessage msg )
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // If the credit service allows the transaction to run offline, it is marked
                // offline and treated as a success with the receipt-display timeout. Otherwise it
                // is marked timed out and the failure dialog opens with no timeout.
                if (creditHandlerService.CanRunOffline(storedValueCreditReloadActivity.Transaction))
                {
                    App.Current.Services.GetService<AddCreditSuccessViewModel>().Transaction = storedValueCreditReloadActivity.Transaction;
                    storedValueCreditReloadActivity.SetOffline();
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                    {
                        UserControlType = typeof(AddCreditSuccessControl),
                        DialogTimeout = new DialogTimeoutMessage { Timeout = displayReceiptTimeout * 1000},
                        Notification = "AddCreditSuccess"
                    });
                }
                else
                {
                    storedValueCreditReloadActivity.SetTransactionTimedOut();
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                    {
                        UserControlType = typeof(AddCreditFailureControl),
                        Notification = "AddCreditFailure"
                    });
                }
            });
        }
        #endregion
    }
}
