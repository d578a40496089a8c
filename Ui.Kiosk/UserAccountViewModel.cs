/*
 * Backs the stored-value account dialog, which shows the balance, a welcome line and a set of
 * option rows. On load it takes the stored-value activity from the session service, subscribes to
 * its info events and registers for dialog timeouts. It then shows or collapses each option row
 * according to the installed device types, the credit-handler client and the account data. Each
 * option command places the activity's transaction on the target view model, resolved from
 * App.Current.Services, and then sends a DialogWindowMessage to open that view. Cancel and dialog
 * timeout complete the activity through the session service. Loads and unloads must alternate
 * because unload undoes the registrations that load makes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Device;
using Service.Fingerprint;
using Service.Language;
using Service.Session;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class UserAccountViewModel : ObservableObject
    {
        /// <summary>
        /// Chooses between the first-visit and returning welcome text for the Demo and VeCashCard
        /// clients. Only unload resets it here, so it has to be set true again before each load
        /// where the first-visit greeting is wanted.
        /// </summary>
        public bool isFirstCheckIn;
        public ICommand ExitPageCommand { get; private set; }
        public ICommand AddCashCommand { get; private set; }
        public ICommand AddCreditCommand { get; private set; }
        public ICommand RedeemPromoCommand { get; private set; }
        public ICommand PinUpdateCommand { get; private set; }
        /// <summary>
        /// Unlike the other commands, this one is replaced on each load with either register or
        /// unregister, so its setter raises a change notification. It stays null until a load
        /// reaches the fingerprint branch.
        /// </summary>
        private ICommand manageFPCommand;
        public ICommand ManageFPCommand
        {
            get { return manageFPCommand; }
            private set { manageFPCommand = value; OnPropertyChanged("ManageFPCommand"); }
        }
        public ICommand StartShoppingCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        private string welcomeMsg;
        public string WelcomeMsg
        {
            get { return welcomeMsg; }
            set { welcomeMsg = value; OnPropertyChanged("WelcomeMsg"); }
        }

        /// <summary>
        /// Each row property is either 1*, which shows the option, or 0*, which collapses its row.
        /// </summary>
        private GridLength addCashRow;
        public GridLength AddCashRow
        {
            get { return addCashRow; }
            set { addCashRow = value; OnPropertyChanged("AddCashRow"); }
        }
        private GridLength addCreditRow;
        public GridLength AddCreditRow
        {
            get { return addCreditRow; }
            set { addCreditRow = value; OnPropertyChanged("AddCreditRow"); }
        }
        private GridLength manageFingerprintRow;
        public GridLength ManageFingerprintRow
        {
            get { return manageFingerprintRow; }
            set { manageFingerprintRow = value; OnPropertyChanged("ManageFingerprintRow"); }
        }
        private GridLength redeemPromoCodesRow;
        public GridLength RedeemPromoCodesRow
        {
            get { return redeemPromoCodesRow; }
            set { redeemPromoCodesRow = value; OnPropertyChanged("RedeemPromoCodesRow"); }
        }
        private GridLength pinUpdateRow;
        public GridLength PinUpdateRow
        {
            get { return pinUpdateRow; }
            set { pinUpdateRow = value; OnPropertyChanged("PinUpdateRow"); }
        }
        private string fingerprintRegistration;
        public string FingerprintRegistration
        {
            get { return fingerprintRegistration; }
            set { fingerprintRegistration = value; OnPropertyChanged("FingerprintRegistration"); }
        }

        private string _addCashText;
        public string AddCashText
        {
            get { return _addCashText; }
            set { _addCashText = value; OnPropertyChanged("AddCashText"); }
        }
        private string _addCreditText;
        public string AddCreditText
        {
            get { return _addCreditText; }
            set { _addCreditText = value; OnPropertyChanged("AddCreditText"); }
        }
        private string _redeemPromoCodeText;
        public string RedeemPromoCodeText
        {
            get { return _redeemPromoCodeText; }
            set { _redeemPromoCodeText = value; OnPropertyChanged("RedeemPromoCodeText"); }
        }
        private string _cancelText;
        public string CancelText
        {
            get { return _cancelText; }
            set { _cancelText = value; OnPropertyChanged("CancelText"); }
        }
        private string pinUpdateText;
        public string PinUpdateText
        {
            get { return pinUpdateText; }
            set { pinUpdateText = value; OnPropertyChanged("PinUpdateText"); }
        }
        private string _accountBalanceText;
        public string AccountBalanceText
        {
            get { return _accountBalanceText; }
            set { _accountBalanceText = value; OnPropertyChanged("AccountBalanceText"); }
        }
        private string _startShoppingText;
        public string StartShoppingText
        {
            get { return _startShoppingText; }
            set { _startShoppingText = value; OnPropertyChanged("StartShoppingText"); }
        }

        private ISessionService sessionService;
        private IDeviceService deviceService;
        private ICreditHandlerService creditHandlerService;
        private IFingerprintService fingerprintService;
        /// <summary>
        /// Refetched on every load and shared by all the command handlers below, which read its
        /// Transaction.
        /// </summary>
        private IStoredValueActivity storedValueActivity;
        private ILanguageService languageService;

        public UserAccountViewModel(
            ISessionService sessionService,
            IDeviceService deviceService,
            ICreditHandlerService creditHandlerService,
            IFingerprintService fingerprintService,
            ILanguageService lngSvc)
        {
            this.languageService = lngSvc;
            this.sessionService = sessionService;
            this.deviceService = deviceService;
            this.creditHandlerService = creditHandlerService;
            this.fingerprintService = fingerprintService;

            ExitPageCommand = new RelayCommand(Cancel);
            AddCreditCommand = new RelayCommand(AddCredit);
            RedeemPromoCommand = new RelayCommand(RedeemPromoCode);
            AddCashCommand = new RelayCommand(AddCash);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            StartShoppingCommand = new RelayCommand(StartShopping);
            PinUpdateCommand = new RelayCommand(PinUpdate);
        }

        private void ViewLoaded()
        {
            // The registration is removed in ViewUnloaded. Registering the same recipient twice
            // for one message type makes the messenger throw, which is why each load needs an
            // unload before the next one.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => { DialogTimedOut(m); });
            storedValueActivity = sessionService.GetActivity<IStoredValueActivity>(true);
            storedValueActivity.GetInfoSuccess += StoredValueActivity_GetInfoSuccess;
            storedValueActivity.GetInfoFailure += StoredValueActivity_GetInfoFailure;

            // Both values start empty. If StoredValueInfo is null, the null-conditional chain
            // leaves them null, which still hides the fingerprint row.
            string balance = string.Empty;
            string accountId = string.Empty;
            if (storedValueActivity != null)
            {
                // The "c" format uses the current culture; for example, a balance of 12.5 becomes
                // "$12.50" under en-US.
                balance = storedValueActivity.Transaction.StoredValueInfo?.Balance.ToString("c");
                accountId = storedValueActivity.Transaction.StoredValueInfo?.AccountId;
            }

            AccountBalanceText = balance;


            // A mock bill validator means there is no real cash acceptor, so Add Cash is
            // collapsed.
            if (deviceService.GetDevice<IBillValidator>() is MockBillValidator)
            {
                AddCashRow = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                AddCashRow = new GridLength(1, GridUnitType.Star);
            }

            // The fingerprint option needs all three of these: a real scanner, fingerprint support
            // reported by the credit handler, and a non-empty account id. The lookup then decides
            // whether the option offers unregister (a fingerprint already exists) or register.
            if (deviceService.GetDevice<IFingerprintScanner>() is MockFingerprintScanner || !creditHandlerService.HasFingerprint() || String.IsNullOrEmpty(accountId))
            {
                ManageFingerprintRow = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                if (fingerprintService.GetAccountFingerprint(accountId) != null)
                {
                    FingerprintRegistration = string.Format(languageService.GetValue("FINGERPRINT_UNREGISTER"));
                    ManageFPCommand = new RelayCommand(UnregisterFingerprint);
                }
                else
                {
                    FingerprintRegistration = string.Format(languageService.GetValue("FINGERPRINT_REGISTER"));
                    ManageFPCommand = new RelayCommand(RegisterFingerprint);
                }

                ManageFingerprintRow = new GridLength(1, GridUnitType.Star);
            }

            IMagneticStripeReader msr = deviceService.GetDevice<IMagneticStripeReader>();
            // A CastlesPay client always shows Add Credit. For any other client the row is shown
            // only when the reader is not a mock and Status() returns true. For example, a
            // non-CastlesPay client with a real reader reporting false gets a collapsed row.
            if (!(creditHandlerService.Client is CastlesPay) && (msr is MockMagneticStripeReader || !msr.Status()))
            {
                AddCreditRow = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                AddCreditRow = new GridLength(1, GridUnitType.Star);
            }

            if (!creditHandlerService.HasPromotionCodes())
            {
                RedeemPromoCodesRow = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                RedeemPromoCodesRow = new GridLength(1, GridUnitType.Star);
            }

            // VeCashCard always gets the PIN/profile row and a named greeting. Demo gets them only
            // when the account has a first name, and all other clients get the plain balance
            // caption. The first name fills the format placeholder of the chosen welcome string.
            if (creditHandlerService.Client is VeCashCard || (creditHandlerService.Client is Demo && !String.IsNullOrEmpty(storedValueActivity.Transaction.StoredValueInfo.FirstName)))
            {
                PinUpdateRow = new GridLength(1, GridUnitType.Star);

                if (isFirstCheckIn)
                {
                    WelcomeMsg = string.Format(languageService.GetValue("STORED_VALUE_CARD_CURRENT_BALANCE_WELCOME"), storedValueActivity.Transaction.StoredValueInfo.FirstName);
                }
                else
                {
                    WelcomeMsg = string.Format(languageService.GetValue("STORED_VALUE_CARD_CURRENT_BALANCE_WELCOMEBACK"), storedValueActivity.Transaction.StoredValueInfo.FirstName);
                }
            }
            else
            {
                PinUpdateRow = new GridLength(0, GridUnitType.Star);
                WelcomeMsg = languageService.GetValue("STORED_VALUE_CARD_CURRENT_BALANCE");
            }

            // Captions are read on every load so they follow the current language.
            AddCashText = languageService.GetValue("ADD_CASH");
            AddCreditText = languageService.GetValue("ADD_CREDIT");
            RedeemPromoCodeText = languageService.GetValue("REDEEM_PROMO_CODE");
            CancelText = languageService.GetValue("CANCEL");
            PinUpdateText = languageService.GetValue("PROFILE_UPDATE");
            StartShoppingText = languageService.GetValue("START_SHOPPING");
        }

        /// <summary>
        /// Detaches exactly what ViewLoaded attached, so the next load does not add a second pair
        /// of handlers. It also clears the shown balance and greeting so the previous account's
        /// values are not briefly displayed.
        /// </summary>
        private void ViewUnloaded()
        {
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
            storedValueActivity.GetInfoSuccess -= StoredValueActivity_GetInfoSuccess;
            storedValueActivity.GetInfoFailure -= StoredValueActivity_GetInfoFailure;
            WelcomeMsg = string.Empty;
            AccountBalanceText = string.Empty;
            isFirstCheckIn = false;

        }
        private void PinUpdate()
        {
            // The transaction is handed over before the message is sent, so the edit-PIN view
            // model already has it when its control is shown.
            App.Current.Services.GetService<StoredValueAccountEditPINViewModel>().Transaction = storedValueActivity.Transaction;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(StoredValueAccountEditPinControl),
                Notification = "StoredValueAccountEditPin"
            });
        }
        /// <summary>
        /// Closes the dialog (null control with "Cancel") and then switches the main content to
        /// product search. The stored-value activity is not completed here, unlike in Cancel.
        /// </summary>
        private void StartShopping()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = null,
                Notification = "Cancel"
            });

            WeakReferenceMessenger.Default.Send(new SwitchCurrentContentViewMessage()
            {
                UserControlType = typeof(ProductSearchControl),
                Notification = "SwitchCurrentViewContent"
            });
        }
        private void Cancel()
        {
            // The activity is completed before the dialog closes, which ends this account's
            // session work.
            sessionService.Complete(storedValueActivity);
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = null,
                Notification = "Cancel"
            });
        }
        private void AddCash()
        {
            App.Current.Services.GetService<AddCashViewModel>().InfoTransaction = storedValueActivity.Transaction;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(AddCashControl),
                Notification = "StoredValueAddCash"
            });
        }
        private void AddCredit()
        {
            App.Current.Services.GetService<AddCreditViewModel>().InfoTransaction = storedValueActivity.Transaction;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(AddCreditControl),
                Notification = "StoredValueAddCredit"
            });
        }
        private void RedeemPromoCode()
        {
            App.Current.Services.GetService<RedeemPromoCodeViewModel>().InfoTransaction = storedValueActivity.Transaction;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(RedeemPromoCodeControl),
                Notification = "RedeemPromoCode"
            });
        }
        private void RegisterFingerprint()
        {
            App.Current.Services.GetService<FingerprintRegistrationViewModel>().InfoTransaction = storedValueActivity.Transaction;
            // USAT clients get the registration control variant with a zip code; all other clients
            // get the standard registration control.
            Type control = creditHandlerService.Client is USAT ? typeof(FingerprintRegistrationZipcodeControl) : typeof(FingerprintRegistrationControl);
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = control,
                Notification = "FingerprintRegistration"
            });
        }

        /// <summary>
        /// Sets the processing view model to unregister mode, gives the fingerprint-registration
        /// activity this account's transaction, and then opens the processing dialog with a
        /// DialogTimeoutMessage whose Timeout is 10000. All three steps finish before the view
        /// opens.
        /// </summary>
        private void UnregisterFingerprint()
        {
            App.Current.Services.GetService<FingerprintRegistrationProcessingViewModel>().Register = false;
            sessionService.GetActivity<IStoredValueFingerprintRegistrationActivity>(true).SetInfoTransaction(storedValueActivity.Transaction);

            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(FingerprintRegistrationProcessingControl),
                DialogTimeout = new DialogTimeoutMessage() { Timeout = 10000 },
                Notification = "FingerprintRegistration"
            });
        }

        /// <summary>
        /// Shows the account failure control. Dispatcher.Invoke runs the send on the UI thread and
        /// blocks the raising thread until it completes.
        /// </summary>
        private void StoredValueActivity_GetInfoFailure(object sender, TransactionData e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(UserAccountFailControl),
                    Notification = "StoredValueManageFailControl"
                });
            });
        }
        /// <summary>
        /// On success, hands the current transaction to the edit-PIN view model and opens its
        /// control under the "LogInControl" notification, on the UI thread.
        /// </summary>
        private void StoredValueActivity_GetInfoSuccess(object sender, TransactionData e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                App.Current.Services.GetService<StoredValueAccountEditPINViewModel>().Transaction = storedValueActivity.Transaction;

                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(StoredValueAccountEditPinControl),
                    Notification = "LogInControl"
                });
            });
        }
        /// <summary>
        /// Runs on the UI thread. It completes the activity first and then sends a "ReturnHome"
        /// dialog message with no control.
        /// </summary>
        public void DialogTimedOut(DialogTimeoutMessage msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                sessionService.Complete(storedValueActivity);

                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = null,
                    Notification = "ReturnHome"
                });
            });
        }
    }
}
