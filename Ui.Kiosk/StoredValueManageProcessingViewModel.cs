/*
 * Shows a processing message while a stored-value request runs, then routes the result to the next
 * dialog. Before the view loads, a caller sets transaction and, if needed, isCheckout. ViewLoaded
 * takes the session's stored-value activity, subscribes to its four success and failure events and
 * to the dialog timeout, and starts the request chosen by the transaction's
 * StoredValueTransactionType. Each event handler works on the UI dispatcher: by transaction type,
 * it fills another view model resolved from the app's service container and sends a
 * DialogWindowMessage naming the control to show. ViewUnloaded undoes the subscriptions and clears
 * transaction and isCheckout, so every showing needs them set again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class StoredValueManageProcessingViewModel : ObservableObject
    {
        private string processingMsg;

        #region Commands

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        #endregion Commands

        #region properties

        public string ProcessingMsg
        {
            get { return processingMsg; }
            set
            {
                processingMsg = value;
                OnPropertyChanged(nameof(ProcessingMsg));
            }
        }

        #endregion properties

        private ICreditHandlerService creditHandlerService;
        private ISessionService sessionService;
        private ILanguageService languageService;
        /// <summary>
        /// Taken from the session in ViewLoaded; the request methods and all handlers use it, so
        /// none of them may run before the first load.
        /// </summary>
        private IStoredValueActivity storedValueActivity;
        /// <summary>
        /// Filled from the session when a checkout login registers successfully.
        /// </summary>
        private ICheckoutActivity checkoutActivity;
        /// <summary>
        /// Read only by TransactionResult, which then marks the login view model as a checkout;
        /// cleared on unload.
        /// </summary>
        public bool isCheckout;
        /// <summary>
        /// Chooses the request in ViewLoaded; when it is null, only the generic processing message
        /// is shown and no request starts.
        /// </summary>
        public TransactionData transaction;

        /// <summary>
        /// Only stores services and binds the load and unload commands; the stored-value activity
        /// is fetched at each load instead.
        /// </summary>
        public StoredValueManageProcessingViewModel(ISessionService sessionService, ICreditHandlerService creditHandlerService, ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            this.creditHandlerService = creditHandlerService;
            this.languageService = lngSvc;
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewLoaded()
        {
            // Handlers added here are removed in ViewUnloaded from whatever instance the field
            // then holds. Load and unload must therefore alternate for each handler to stay
            // attached exactly once.
            storedValueActivity = sessionService.GetActivity<IStoredValueActivity>(true);
            storedValueActivity.GetInfoSuccess += StoredValueActivity_GetInfoSuccess;
            storedValueActivity.RegistrationSuccess += StoredValueActivity_RegistrationSuccess;
            storedValueActivity.GetInfoFailure += StoredValueActivity_GetInfoFailure;
            storedValueActivity.RegistrationFailure += StoredValueActivity_RegistrationFailure;
            // Paired with the Unregister in ViewUnloaded; WeakReferenceMessenger throws if this
            // recipient registers twice for the same message type.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) =>
            {
                DialogueTimedOut(m);
            });
            if (transaction != null)
            {
                // StoredValueInfo is dereferenced without a null check, so a non-null transaction
                // must carry it.
                switch (transaction.StoredValueInfo.StoredValueTransactionType)
                {
                    case StoredValueTransactionType.NewAccount:
                        ProcessingMsg = languageService.GetValue("PROCESSING");
                        RegisterAccount(transaction);
                        break;

                    // Both login types search with the login flag true. For example,
                    // LoginAccountForCheckout calls AccountSearch(info, true), and on success
                    // GetInfoSuccess moves to checkout processing.
                    case StoredValueTransactionType.LoginAccount:
                    case StoredValueTransactionType.LoginAccountForCheckout:
                        ProcessingMsg = languageService.GetValue("PROCESSING");
                        LogginingAccount(transaction.StoredValueInfo, true);
                        break;

                    case StoredValueTransactionType.AccountInfo:
                        ProcessingMsg = languageService.GetValue("PROCESSING");
                        UpdatingAccount(transaction);
                        break;

                    case StoredValueTransactionType.ForgotPin:
                        ProcessingMsg = languageService.GetValue("PROCESSING");
                        RecoverPin(transaction.StoredValueInfo);
                        break;

                    // LoginAmountCheckout uses the same search but passes the login flag as false.
                    case StoredValueTransactionType.LoginAmountCheckout:
                        ProcessingMsg = languageService.GetValue("PROCESSING");
                        LogginingAccount(transaction.StoredValueInfo, false);
                        break;

                    // Any other type, such as ExistingAccount, only shows the generic message;
                    // nothing is sent to the activity.
                    default:
                        // string.Format puts the stored-value name from the credit handler into
                        // placeholder {0} of the resource text.
                        ProcessingMsg = string.Format(languageService.GetValue("STORED_VALUE_ACCOUNT_PROCESSING"), creditHandlerService.GetStoredValueName());
                        break;
                }
            }
            else
            {
                ProcessingMsg = string.Format(languageService.GetValue("STORED_VALUE_ACCOUNT_PROCESSING"), creditHandlerService.GetStoredValueName());
            }
        }

        /// <summary>
        /// Requires an earlier ViewLoaded, since storedValueActivity is only assigned there. It
        /// removes the timeout listener and the same four handlers.
        /// </summary>
        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            storedValueActivity.GetInfoSuccess -= StoredValueActivity_GetInfoSuccess;
            storedValueActivity.GetInfoFailure -= StoredValueActivity_GetInfoFailure;
            storedValueActivity.RegistrationSuccess -= StoredValueActivity_RegistrationSuccess;
            storedValueActivity.RegistrationFailure -= StoredValueActivity_RegistrationFailure;
            // Resetting both means the next showing needs transaction and isCheckout assigned
            // again before load.
            isCheckout = false;
            transaction = null;
        }

        /// <summary>
        /// Registers with the transaction's StoredValueInfo and true. Nothing is returned; this
        /// view model sees the outcome only through the activity events subscribed at load.
        /// </summary>
        public void RegisterAccount(TransactionData transaction)
        {
            storedValueActivity.Register(transaction.StoredValueInfo, true);
        }

        /// <summary>
        /// Forwards the flag unchanged: true for the two login types, false for
        /// LoginAmountCheckout.
        /// </summary>
        public void LogginingAccount(AccountInfo accountInfo, bool isLoginingToAccount)
        {
            storedValueActivity.AccountSearch(accountInfo, isLoginingToAccount);
        }

        /// <summary>
        /// Passes the whole transaction, not just StoredValueInfo, to the activity.
        /// </summary>
        public void UpdatingAccount(TransactionData transaction)
        {
            storedValueActivity.UpdateInfo(transaction);
        }

        /// <summary>
        /// Both success handlers and RegistrationFailure have a ForgotPin branch that shows a short
        /// message dialog.
        /// </summary>
        public void RecoverPin(AccountInfo accountInfo)
        {
            storedValueActivity.RecoverPin(accountInfo);
        }

        #region RegisterOrGetAccountEvent

        /// <summary>
        /// Does its work through the UI dispatcher because it sends navigation messages and changes
        /// view models bound to views. NewAccount goes back to the registration form with the
        /// barcode, and ExistingAccount opens the existing-account screen with the transaction.
        /// Anything else, including a missing StoredValueInfo thanks to the ?. checks, shows the
        /// generic failure control.
        /// </summary>
        private void StoredValueActivity_GetInfoFailure(object sender, TransactionData e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (e.StoredValueInfo?.StoredValueTransactionType == StoredValueTransactionType.NewAccount)
                {
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(NewAccountRegistrationControl),
                        Notification = "NewAccount"
                    });
                    // The registration view model is resolved from the app's service container
                    // after the dialog message is sent. It receives the barcode carried by the
                    // failed lookup.
                    NewAccountRegistrationViewModel newAccountViewmodel = App.Current.Services.GetService<NewAccountRegistrationViewModel>();
                    newAccountViewmodel.BarcodeNumber = e.Barcode;
                }
                else if (e.StoredValueInfo?.StoredValueTransactionType == StoredValueTransactionType.ExistingAccount)
                {
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(StoredValueExistingAccountControl),
                        Notification = "StoredValueManageFailControl"
                    });

                    StoredValueExistingAccountViewModel storedValueExisingAccountFail = App.Current.Services.GetService<StoredValueExistingAccountViewModel>();
                    // Copies the event's barcode into StoredValueInfo before the whole transaction
                    // is handed to the existing-account view model.
                    e.StoredValueInfo.Barcode = e.Barcode;
                    storedValueExisingAccountFail.Transaction = e;
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(UserAccountFailControl),
                        Notification = "StoredValueManageFailControl"
                    });
                }
            });
        }

        /// <summary>
        /// Unlike the failure handler, this reads StoredValueInfo without ?., so a successful event
        /// must carry it. A checkout login goes to checkout processing, ForgotPin shows a short
        /// confirmation, and any other type opens the account screen with a timeout of 15000.
        /// </summary>
        private void StoredValueActivity_GetInfoSuccess(object sender, TransactionData e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (e.StoredValueInfo.StoredValueTransactionType == StoredValueTransactionType.LoginAccountForCheckout)
                {
                    // The flag and the transaction are assigned to the checkout view model before
                    // the dialog that shows it is requested.
                    CheckoutProcessingStoredValueViewModel checkoutProcessingStoredValueViewModel = App.Current.Services.GetService<CheckoutProcessingStoredValueViewModel>();
                    checkoutProcessingStoredValueViewModel.isCheckOutWithStoredValueLogin = true;
                    checkoutProcessingStoredValueViewModel.transaction = e;
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(CheckoutProcessingStoredValueControl),
                        Notification = "CheckoutWithLoginingTheAccount"
                    });
                }
                else if (e.StoredValueInfo.StoredValueTransactionType == StoredValueTransactionType.ForgotPin)
                {
                    // Same confirmation dialog as the ForgotPin branch of RegistrationSuccess,
                    // with a timeout of 3000.
                    var viewmodel = App.Current.Services.GetService<DialogMessageViewModel>();
                    viewmodel.DialogMessage = "Link send successfully!";
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(DialogMessageControl),
                        DialogTimeout = new DialogTimeoutMessage() { Timeout = 3000 },
                        Notification = "CardReadError"
                    });
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(UserAccountControl),
                        DialogTimeout = new DialogTimeoutMessage() { Timeout = 15000 },
                        Notification = "StoredValueManageAccount"
                    });
                }
            });
        }

        /// <summary>
        /// Routes a successful registration by type. A checkout login completes checkout directly
        /// without sending a dialog message, ForgotPin shows the confirmation, and the others open
        /// the account screen as a first check-in.
        /// </summary>
        private void StoredValueActivity_RegistrationSuccess(object sender, TransactionData e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (e.StoredValueInfo.StoredValueTransactionType == StoredValueTransactionType.LoginAccountForCheckout)
                {
                    // Stores the session's checkout activity in the field before checkout
                    // continues through the checkout processing view model.
                    checkoutActivity = sessionService.GetActivity<ICheckoutActivity>(true);
                    CheckoutProcessingStoredValueViewModel checkoutProcessingStoredValueViewModel = App.Current.Services.GetService<CheckoutProcessingStoredValueViewModel>();
                    checkoutProcessingStoredValueViewModel.CheckoutwithLogin();
                }
                else if (e.StoredValueInfo.StoredValueTransactionType == StoredValueTransactionType.ForgotPin)
                {
                    var viewmodel = App.Current.Services.GetService<DialogMessageViewModel>();
                    viewmodel.DialogMessage = "Link send successfully!";
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(DialogMessageControl),
                        DialogTimeout = new DialogTimeoutMessage() { Timeout = 3000 },
                        Notification = "CardReadError"
                    });
                }
                else
                {
                    UserAccountViewModel userAccountViewModel = App.Current.Services.GetService<UserAccountViewModel>();
                    // Marks the account view model as a first check-in before the account screen
                    // is requested.
                    userAccountViewModel.isFirstCheckIn = true;
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(UserAccountControl),
                        DialogTimeout = new DialogTimeoutMessage() { Timeout = 15000 },
                        Notification = "StoredValueManageAccount"
                    });
                }
            });
        }

        /// <summary>
        /// Branches in order: ExistingAccount, the two login types, ForgotPin, NewAccount, then a
        /// generic failure. Login failures look at the credit handler client's ResultMessage: "403"
        /// and "404" reopen the login screen with a specific error, and anything else shows the
        /// generic failure control.
        /// </summary>
        private void StoredValueActivity_RegistrationFailure(object sender, TransactionData e)
        {
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (e.StoredValueInfo.StoredValueTransactionType == StoredValueTransactionType.ExistingAccount)
                    {
                        WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                        {
                            UserControlType = typeof(StoredValueExistingAccountControl),
                            Notification = "StoredValueManageFailControl"
                        });

                        StoredValueExistingAccountViewModel storedValueExisingAccountFail = App.Current.Services.GetService<StoredValueExistingAccountViewModel>();
                        e.StoredValueInfo.Barcode = e.Barcode;
                        storedValueExisingAccountFail.Transaction = e;
                    }
                    else if (e.StoredValueInfo.StoredValueTransactionType == StoredValueTransactionType.LoginAccount || e.StoredValueInfo.StoredValueTransactionType == StoredValueTransactionType.LoginAccountForCheckout)
                    {
                        // The checkout flag is set on the login view model before the result code
                        // is checked, so it holds for every login-for-checkout failure.
                        if (e.StoredValueInfo.StoredValueTransactionType == StoredValueTransactionType.LoginAccountForCheckout)
                        {
                            LogInAccountViewModel logInAccountViewModel = App.Current.Services.GetService<LogInAccountViewModel>();
                            logInAccountViewModel.isCheckout = true;
                        }

                        // Only VeCashCard and Demo clients have their ResultMessage checked. For
                        // example, a Demo client reporting "404" on LoginAccount calls
                        // TransactionResult(e, "404"), which shows the account-not-found text.
                        if (creditHandlerService.Client is VeCashCard vca)
                        {
                            if (vca.ResultMessage == "403")
                            {
                                TransactionResult(e, "403");
                            }
                            else if (vca.ResultMessage == "404")
                            {
                                TransactionResult(e, "404");
                            }
                            else
                            {
                                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                                {
                                    UserControlType = typeof(UserAccountFailControl),
                                    Notification = "StoredValueManageFailControl"
                                });
                            }
                        }
                        else if (creditHandlerService.Client is Demo demo)
                        {
                            if (demo.ResultMessage == "403")
                            {
                                TransactionResult(e, "403");
                            }
                            else if (demo.ResultMessage == "404")
                            {
                                TransactionResult(e, "404");
                            }
                            else
                            {
                                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                                {
                                    UserControlType = typeof(UserAccountFailControl),
                                    Notification = "StoredValueManageFailControl"
                                });
                            }
                        }
                        else
                        {
                            // Any other client type always gets the generic failure control.
                            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                            {
                                UserControlType = typeof(UserAccountFailControl),
                                Notification = "StoredValueManageFailControl"
                            });
                        }
                    }
                    else if (e.StoredValueInfo.StoredValueTransactionType == StoredValueTransactionType.ForgotPin)
                    {
                        var viewmodel = App.Current.Services.GetService<DialogMessageViewModel>();
                        viewmodel.DialogMessage = "Error occured! Please try again later!";
                        WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                        {
                            UserControlType = typeof(DialogMessageControl),
                            DialogTimeout = new DialogTimeoutMessage() { Timeout = 3000 },
                            Notification = "CardReadError"
                        });
                    }
                    else if (e.StoredValueInfo.StoredValueTransactionType == StoredValueTransactionType.NewAccount)
                    {
                        // A failed new-account registration returns to the registration form,
                        // which then receives the barcode.
                        WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                        {
                            UserControlType = typeof(NewAccountRegistrationControl),
                            Notification = "NewAccount"
                        });
                        NewAccountRegistrationViewModel newAccountViewmodel = App.Current.Services.GetService<NewAccountRegistrationViewModel>();
                        newAccountViewmodel.BarcodeNumber = e.Barcode;
                    }
                    else
                    {
                        // Every type not matched above lands here.
                        WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                        {
                            UserControlType = typeof(UserAccountFailControl),
                            Notification = "StoredValueManageFailControl"
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Shows the login screen with an error for a failed login. Only "403" selects the
        /// wrong-PIN text; any other code, in practice "404" from the callers, selects the
        /// account-not-found text.
        /// </summary>
        private void TransactionResult(TransactionData e, string ErrorCode)
        {
            LogInAccountViewModel storedValueLogINFail = App.Current.Services.GetService<LogInAccountViewModel>();
            if (ErrorCode == "403")
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(LogInAccountControl),
                    Notification = "Login403Error"
                });
                // The error text is set after the dialog request; the visibility and entry below
                // finish filling the login view model.
                storedValueLogINFail.PinErrorText = languageService.GetValue("PIN_WRONG_ENTERED");
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(LogInAccountControl),
                    Notification = "Login404Error"
                });
                storedValueLogINFail.PinErrorText = languageService.GetValue("ACCOUNT_NOT_FOUND");
            }
            storedValueLogINFail.PinErrorTextVisibility = Visibility.Visible;
            // Refills the login entry with the search text from the failed request;
            // StoredValueInfo must be non-null here.
            storedValueLogINFail.EmailOrPhoneNumberEntry = e.StoredValueInfo.SearchEntry;
            // Only ever sets the login flag to true, so a true already set elsewhere, for example
            // by the login-for-checkout branch, is never undone here.
            if (isCheckout)
            {
                storedValueLogINFail.isCheckout = true;
            }
        }

        /// <summary>
        /// Handles a dialog timeout while processing. The activity is set offline first, then its
        /// current transaction decides the next screen. Without StoredValueInfo the user goes back
        /// to the account manager; with it, the account screen opens with a timeout of 10000. The
        /// activity's Transaction itself must be non-null.
        /// </summary>
        private void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                storedValueActivity.SetOffline();
                if (storedValueActivity.Transaction.StoredValueInfo == null)
                {
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(UserAccountFailControl),
                        Notification = "GoBackToAccountManager"
                    });
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                    {
                        UserControlType = typeof(UserAccountControl),
                        DialogTimeout = new DialogTimeoutMessage() { Timeout = 10000 },
                        Notification = "StoredValueManageAccount"
                    });
                }
            });
        }
        #endregion RegisterOrGetAccountEvent
    }
}
