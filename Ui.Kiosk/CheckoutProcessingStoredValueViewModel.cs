/*
 * Drives the kiosk screen shown while a stored-value payment runs, and turns the checkout
 * activity's outcome into a dialog request sent over the weak-reference messenger. On load it
 * shows a localized processing message, subscribes to the session's checkout activity events and
 * to dialog timeouts, and reads the success screen type and receipt timeout from configuration. If
 * the public login flag was set beforehand, it then starts checkout with the public transaction.
 * Success may queue an SMS or email receipt through the equipment repository. A timeout falls back
 * to offline processing when the credit handler allows it, and unload removes every subscription,
 * so Loaded must run before Unloaded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Language;
using Service.Session;

namespace Ui.Kiosk
{
    public class CheckoutProcessingStoredValueViewModel : ObservableObject
    {
        #region Fields
        private string _ProcessingMessage;
        /// <summary>
        /// Set by the caller before the view loads; CheckoutwithLogin passes it to the checkout
        /// activity.
        /// </summary>
        public Service.CreditHandler.TransactionData transaction;
        private ICheckoutActivity checkoutActivity;
        private ISessionService sessionService;
        private ICreditHandlerService creditHandlerService;
        private ILanguageService languageService;
        private IConfigurationService configurationService;
        private IEquipmentRepository equipmentRepository;
        /// <summary>
        /// Set from outside before the view loads; Loaded reads it to decide whether to start
        /// checkout at once, and Unloaded clears it.
        /// </summary>
        public bool isCheckOutWithStoredValueLogin;
        /// <summary>
        /// Success dialog type chosen in Loaded and reused by the online success paths and the
        /// offline success path.
        /// </summary>
        private Type returnType;
        /// <summary>
        /// Seconds, never below 5 once Loaded has run; multiplied by 1000 to get the dialog timeout
        /// in milliseconds.
        /// </summary>
        private int displayReceiptTimeout;
        /// <summary>
        /// Created once in the constructor and reused for each SMS and email receipt check.
        /// </summary>
        private PhoneAttribute phoneNumberValidator;
        private EmailAddressAttribute emailValidator;
        #endregion Fields
        #region Properties
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        /// <summary>
        /// Raises the change notification by name so the bound processing text refreshes.
        /// </summary>
        public string ProcessingMessage { get => _ProcessingMessage; set { _ProcessingMessage = value; OnPropertyChanged("ProcessingMessage"); } }
        #endregion Properties
        public CheckoutProcessingStoredValueViewModel(ISessionService sessionService, ICreditHandlerService creditHandlerService, ILanguageService languageService, IConfigurationService configurationService,
            IEquipmentRepository equipmentRepository)
        {
            this.sessionService = sessionService;
            this.creditHandlerService = creditHandlerService;
            this.languageService = languageService;
            this.configurationService = configurationService;
            this.equipmentRepository = equipmentRepository;
            // These commands are bound to the view's load and unload, so subscriptions exist only
            // between those two events.
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            phoneNumberValidator = new PhoneAttribute();
            emailValidator = new EmailAddressAttribute();
        }
        #region View Events
        private void Loaded()
        {
            string storedValueName = creditHandlerService.GetStoredValueName();
            // The stored-value name replaces the placeholder in the localized template.
            ProcessingMessage = string.Format(languageService.GetValue("PROCESSING_STORED_VALUE_TRANSACTION"), storedValueName);
            // Kept in a field because Unloaded must detach from the same activity instance the
            // handlers were attached to.
            checkoutActivity = sessionService.GetActivity<ICheckoutActivity>(true);
            checkoutActivity.CheckoutSuccess += CheckoutActivity_CheckoutSuccess;
            checkoutActivity.CheckoutFailed += CheckoutActivity_CheckoutFailed;
            // Loaded and Unloaded must alternate, because the messenger throws when the same
            // recipient registers twice for one message type.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => DialogueTimedOut(m));
            // True, which is also the default, selects the plain success control; false selects
            // the receipt control.
            returnType = (configurationService.GetValue(SettingNames.DISPLAYRECEIPTOPTIONAL, true) ? typeof(CheckoutSuccessControl) : typeof(CheckoutSuccessReceiptControl));
           
            displayReceiptTimeout = configurationService.GetValue(SettingNames.DISPLAYRECEIPTTIMEOUT, 5);
            // Clamps the configured value, e.g. 3 becomes 5, while 8 stays 8 and later gives an
            // 8000 ms dialog timeout.
            displayReceiptTimeout = (displayReceiptTimeout >= 5 ? displayReceiptTimeout : 5);

            // Runs after the event handlers are attached, so an outcome raised during checkout is
            // not missed.
            if (isCheckOutWithStoredValueLogin)
            {
                CheckoutwithLogin();
            }
        }

        private void Unloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            checkoutActivity.CheckoutSuccess -= CheckoutActivity_CheckoutSuccess;
            checkoutActivity.CheckoutFailed -= CheckoutActivity_CheckoutFailed;
            // Reset so a later load does not start checkout again unless the flag is set anew.
            isCheckOutWithStoredValueLogin = false;
        }
        /// <summary>
        /// Requires Loaded to have run first, since it uses the activity fetched there.
        /// </summary>
        public void CheckoutwithLogin()
        {
            checkoutActivity.CheckOutWithLogin(transaction);
        }
        #endregion View Events

        #region Service Events
        private void CheckoutActivity_CheckoutFailed(object sender, TransactionData transaction)
        {
            // The event may arrive off the UI thread, so the handler runs synchronously on the
            // dispatcher before touching view models and dialogs.
            Application.Current.Dispatcher.Invoke(delegate
            {
                // Specific failure screens apply only to online transactions; insufficient funds
                // is checked before an unregistered barcode, and offline failures always get the
                // generic screen.
                if (!transaction.Offline && transaction.InsufficientFunds)
                {
                    // The transaction is handed to the dialog's view model from the service
                    // container before the dialog is requested.
                    App.Current.Services.GetService<CheckoutFailureInsufficientFundsViewModel>().Transaction = transaction;
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                    {
                        UserControlType = typeof(CheckoutFailureInsufficientFundsControl),
                        Notification = "CheckoutFailureInsufficientFunds"
                    });
                }
                else if (!transaction.Offline && transaction.IsNotRegistered)
                {
                    App.Current.Services.GetService<CheckoutFailureNotRegisteredBarcodeViewModel>().Transaction = transaction;
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                    {
                        UserControlType = typeof(CheckoutFailureNotRegisteredBarcodeControl),
                        Notification = "CheckoutFailureNotRegisteredBarcode"
                    });
                }
                else
                {
                    // Generic failure dialog, sent without a timeout.
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                    {
                        UserControlType = typeof(CheckoutFailureControl),
                        Notification = "CheckoutFailure"
                    });
                }
            });
        }
        private void CheckoutActivity_CheckoutSuccess(object sender, TransactionData e)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                // The success view model receives the transaction before any branch, so every
                // success screen below shares it.
                App.Current.Services.GetService<CheckoutSuccessViewModel>().Transaction = e;
                if (e.StoredValueInfo != null)
                {
                    // SMS wins when both SMS and email are checked; with neither checked, the
                    // plain success dialog is shown.
                    if (e.StoredValueInfo.isSMSChecked)
                    {
                        SendSms(e);
                    }
                    else if (e.StoredValueInfo.isEmailChecked)
                    {
                        SendEmail(e);
                    }
                    else
                    {
                        WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                        {
                            UserControlType = returnType,
                            DialogTimeout = new DialogTimeoutMessage { Timeout = displayReceiptTimeout * 1000 },
                            Notification = "CheckoutSuccess"
                        });
                    }
                }
                else
                {
                    // Without stored-value details there is no receipt choice, so the configured
                    // success dialog is shown directly.
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                    {
                        UserControlType = returnType,
                        DialogTimeout = new DialogTimeoutMessage { Timeout = displayReceiptTimeout * 1000 },
                        Notification = "CheckoutSuccess"
                    });
                }
            });
        } 
        private void SendEmail(TransactionData e)
        {
            string email = e.StoredValueInfo.Email;
            // A non-empty address that passes the email attribute queues the receipt and shows a
            // 3-second confirmation; anything else shows the validation failure screen.
            if (!string.IsNullOrEmpty(email) && emailValidator.IsValid(email) && e != null)
            {
                // Queues an email receipt message carrying the address, transaction id and sale.
                equipmentRepository.AddMessage(MessageTypes.Receipt_EMail, email, e.TransactionId, "", e.Sale);
                ReceiptEmailSentSuccessfullyViewModel viewmodel = App.Current.Services.GetService<ReceiptEmailSentSuccessfullyViewModel>();
                viewmodel.transaction = e;
                viewmodel.isAutoMessage = true;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(ReceiptEmailSentSuccessfullyControl),
                    DialogTimeout = new DialogTimeoutMessage { Timeout = 3000 },
                    Notification = "EmailSent"
                });
            }
            else
            {
                // Prepares the email entry screen with the transaction, and ReturnType points the
                // failure dialog back to that screen along with the rejected address.
                App.Current.Services.GetService<ReceiptEmailViewModel>().Transaction = e;
                ReceiptEmailValidationFailedViewModel viewmodel = App.Current.Services.GetService<ReceiptEmailValidationFailedViewModel>();
                viewmodel.ReturnType = typeof(ReceiptEmailControl);
                viewmodel.Email = email;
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
            string phonenumber = e.StoredValueInfo.PhoneNumber;
            // Needs a non-null number that passes the phone attribute and has at least 10
            // characters, e.g. "555-1234" is rejected for being only 8 characters long.
            if (phonenumber != null && phoneNumberValidator.IsValid(phonenumber) && phonenumber.Length >= 10 && e != null)
            {
                // Queues an SMS receipt message carrying the number, transaction id and sale.
                equipmentRepository.AddMessage(MessageTypes.Receipt_SMS, phonenumber, e.TransactionId, "", e.Sale);
                ReceiptSMSSentSuccessfullyViewModel viewmodel = App.Current.Services.GetService<ReceiptSMSSentSuccessfullyViewModel>();
                viewmodel.transaction = e;
                viewmodel.isAutoMessage = true;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(ReceiptSMSSentSuccessfullyControl),
                    DialogTimeout = new DialogTimeoutMessage { Timeout = 3000 },
                    Notification = "SMSSent"
                });
            }
            else
            {
                // Prepares the SMS entry screen with the transaction and hands the rejected number
                // to the failure dialog, which returns to SMS entry.
                App.Current.Services.GetService<ReceiptSMSViewModel>().Transaction = e;
                ReceiptSMSValidationFailedViewModel viewmodel = App.Current.Services.GetService<ReceiptSMSValidationFailedViewModel>();
                viewmodel.ReturnType = typeof(ReceiptSMSControl);
                viewmodel.PhoneNumber = phonenumber;
                // This failure dialog closes after 2000 ms, shorter than the 3000 ms used by the
                // other receipt dialogs.
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(ReceiptSMSValidationFailedControl),
                    DialogTimeout = new DialogTimeoutMessage { Timeout = 2000 },
                    Notification = "SmsValidationFailed"
                });
            }
        }
        #endregion Service Events

        #region Methods
        /// <summary>
        /// Runs for each DialogTimeoutMessage sent on the default messenger while this view model
        /// is registered, using the activity's current transaction.
        /// </summary>
        private void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                // When the credit handler allows offline use, the transaction is switched offline;
                // otherwise it is marked timed out and the generic failure is shown.
                if (creditHandlerService.CanRunOffline(checkoutActivity.Transaction))
                {
                    checkoutActivity.SetOffline();
                    // Offline but short of funds: the failure dialog is shown, then the
                    // transaction is saved with status Synchronised.
                    if (checkoutActivity.Transaction.InsufficientFunds)
                    {
                        App.Current.Services.GetService<CheckoutFailureInsufficientFundsViewModel>().Transaction = checkoutActivity.Transaction;
                        WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                        {
                            UserControlType = typeof(CheckoutFailureInsufficientFundsControl),
                            Notification = "CheckoutFailureInsufficientFunds"
                        });
                        TransactionData transaction = checkoutActivity.Transaction;
                        transaction.Status = CreditHandlerTransactionStatus.Synchronised;
                        creditHandlerService.SaveToDB(transaction);
                    }
                    else
                    {
                        // A successful offline purchase completes the shopping activity before the
                        // checkout activity, then shows the configured success dialog.
                        if (creditHandlerService.PurchaseOffline(checkoutActivity.Transaction))
                        {
                            checkoutActivity.SetOffline();
                            App.Current.Services.GetService<CheckoutSuccessViewModel>().Transaction = checkoutActivity.Transaction;
                            sessionService.Complete(sessionService.GetActivity<IShoppingActivity>(), null);
                            sessionService.Complete(checkoutActivity);
                            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                            {
                                UserControlType = returnType,
                                DialogTimeout = new DialogTimeoutMessage { Timeout = displayReceiptTimeout * 1000 },
                                Notification = "CheckoutSuccess"
                            });
                        }
                        else
                        {
                            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                            {
                                UserControlType = typeof(CheckoutFailureControl),
                                Notification = "CheckoutFailure"
                            });
                        }
                    }

                }
                else
                {
                    // Marks the activity's transaction as timed out before the generic failure
                    // dialog is sent.
                    checkoutActivity.SetTransactionTimedOut();
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                    {
                        UserControlType = typeof(CheckoutFailureControl),
                        Notification = "CheckoutFailure"
                    });
                }

            });
        }
        #endregion Methods
    }
}
