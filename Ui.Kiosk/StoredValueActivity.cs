/*
 * Lets a kiosk customer open a stored-value account by barcode, magnetic card, fingerprint or a
 * card read on the Nayax terminal, and runs account registration, search, update and PIN recovery
 * through the credit handler's client. Focus attaches the device handlers and Unfocus removes
 * them. Each input handler builds a new TransactionData, installs it with SetTransaction and
 * submits it through GetInfo. SetTransaction keeps Transaction_PropertyChanged attached to the
 * current transaction only; that handler waits for a final Status and raises a success or failure
 * event chosen by the response's StoredValueTransactionType. SetOffline replaces a pending online
 * lookup with the locally kept balance, and Complete drops the current transaction.
 */
using System;
using System.Collections.Generic;
using DataModel;
using NLog;
using Service.Configuration;
using Service.CreditHandler;
using Service.CreditHandler.Helpers;
using Service.Device;
using Service.Fingerprint;
using Service.Session;

namespace Ui.Kiosk
{
    public class StoredValueActivity : IStoredValueActivity, ISessionActivity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly ISessionService sessionService;
        private readonly IDeviceService deviceService;
        private readonly ICreditHandlerService creditHandler;
        private readonly IFingerprintService fingerprintService;
        private readonly IConfigurationService configurationService;
        private IFingerprintScanner fingerPrintScanner;
        private IMagneticStripeReader magneticStripeReader;
        private IBarcodeScanner barcodeScanner;
        private INayaxTerminal nayaxTerminal;

        /// <summary>
        /// Cleared again by a Nayax card read and by Unfocus, so CancelSession is sent only for a
        /// session that is still waiting for a card.
        /// </summary>
        private bool nayaxOpenSession = false;   // True if we've told the Nayax to open a session (Session Info)

        public event EventHandler Completed;
        public event EventHandler<string> InvalidBarcode;

        public event EventHandler<TransactionData> GetInfoSuccess;
        public event EventHandler<TransactionData> GetInfoFailure;

        public event EventHandler<TransactionData> RegistrationSuccess;
        public event EventHandler<TransactionData> RegistrationFailure;
        public TransactionData Transaction { get; private set; }
        public bool IsFocused { get; set; }
        public bool IsCompleted { get; set; }
        public bool HasTimer
        {
            get { return true; }
        }

        public StoredValueActivity(ISessionService sessionService, IDeviceService deviceService, ICreditHandlerService creditHandler, IFingerprintService fingerprintService, IConfigurationService configurationService)
        {
            this.sessionService = sessionService;
            this.deviceService = deviceService;
            this.creditHandler = creditHandler;
            this.fingerprintService = fingerprintService;
            this.configurationService = configurationService;
            // IsCompleted starts true before any Focus call; Complete sets it to true again.
            IsCompleted = true;
        }


        /// <summary>
        /// Must be paired with Unfocus, which removes the same handlers; calling Focus twice
        /// without Unfocus adds each handler twice, so every scan would start two lookups. Swipes
        /// reported by a CastlesPay client go to the same handler as the magnetic stripe reader.
        /// </summary>
        public void Focus()
        {
            IsFocused = true;
            logger.Info("StoredValueActivity - Attaching BCS/MSR/FP");
            barcodeScanner = deviceService?.GetDevice<IBarcodeScanner>();
            barcodeScanner.BarcodeScanned += BarcodeScanner_BarcodeScanned;

            magneticStripeReader = deviceService?.GetDevice<IMagneticStripeReader>();
            magneticStripeReader.CardRead += MagneticStripeReader_MagstripeScanned;

            fingerPrintScanner = deviceService?.GetDevice<IFingerprintScanner>();
            fingerPrintScanner.FingerprintScanned += FingerPrintScanner_FingerPrintScanned;

            nayaxTerminal = deviceService.GetDevice<INayaxTerminal>();
            nayaxTerminal.CardRead += NayaxTerminal_CardRead;

            if (creditHandler.Client is CastlesPay)
            {
                ((CastlesPay)creditHandler.Client).CardSwiped += MagneticStripeReader_MagstripeScanned;
            }
        }

        /// <summary>
        /// Asks the terminal to open an info session so that a card tap is reported through
        /// CardRead; the mock terminal is skipped and the flag stays false, so Unfocus sends no
        /// cancel to it.
        /// </summary>
        public void NayaxTerminal_StartSession()
        {
            if (!(nayaxTerminal is MockNayaxTerminal))
            {
                nayaxTerminal.InfoSession();
                nayaxOpenSession = true;
            }
        }

        /// <summary>
        /// The card number is stored in Token, the field a fingerprint lookup also fills, and the
        /// method is set to Fingerprint; no TokenIdentity is set here.
        /// </summary>
        private void NayaxTerminal_CardRead(object sender, string cardNumber)
        {

            sessionService.ActivityDetected(this, "StoredValueActivity NayaxCardRead");

            // The read ends the terminal's info session, so Unfocus must not cancel it.
            nayaxOpenSession = false;

            try
            {

                SetTransaction(new TransactionData
                {
                    TransactionType = TransactionType.StoredValue,
                    TransactionMethod = TransactionMethod.Fingerprint,
                    Token = cardNumber
                });

                GetInfo();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "StoredValueActivity MagStripeScanned - An unhandled exception has occurred");
            }
        }
        /// <summary>
        /// Depends on Focus having run, since the device fields are only assigned there.
        /// </summary>
        public void Unfocus()
        {
            IsFocused = false;
            logger.Info("StoredValueActivity Unfocus - Detaching BCS/MSR/FP from Stored Value Activity");
            barcodeScanner.BarcodeScanned -= BarcodeScanner_BarcodeScanned;
            magneticStripeReader.CardRead -= MagneticStripeReader_MagstripeScanned;
            fingerPrintScanner.FingerprintScanned -= FingerPrintScanner_FingerPrintScanned;

            // Cancels an info session opened by NayaxTerminal_StartSession that no card read has
            // ended yet; CardRead is detached only after this.
            if (nayaxOpenSession)
            {
                nayaxTerminal.CancelSession();
                nayaxOpenSession = false;
            }

            nayaxTerminal.CardRead -= NayaxTerminal_CardRead;

            if (creditHandler.Client is CastlesPay)
            {
                ((CastlesPay)creditHandler.Client).CardSwiped -= MagneticStripeReader_MagstripeScanned;
            }
        }

        /// <summary>
        /// Requires a current Transaction. The listener is removed before Status is set below, so
        /// this offline result raises none of the GetInfo or Registration events. StoredValueInfo
        /// is cleared before the offline lookup, so a failed lookup leaves null rather than the
        /// earlier online data. Either way the transaction, with the outcome text appended to
        /// TransactionResult, is saved through the credit handler.
        /// </summary>
        public void SetOffline()
        {
            Transaction.Offline = true;
            Transaction.PropertyChanged -= Transaction_PropertyChanged;
            sessionService.ActivityAlert("TransactionWentOffline", $"TransactionID: {Transaction.Id} Method:{Transaction.TransactionMethod.ToString()} AccountInfo");
            Balance offlineBalance = creditHandler.GetOfflineBalance(Transaction.GetStoredValueCardNumber());
            Transaction.StoredValueInfo = null;
            if (offlineBalance != null)
            {
                Transaction.StoredValueInfo = offlineBalance.ToAccountInfo();
                Transaction.TransactionResult += "Offline Balance retreival succeeded";
                Transaction.Status = CreditHandlerTransactionStatus.Success;
            }
            else
            {
                Transaction.TransactionResult += "Offline Balances Disabled/Failed";
                Transaction.Status = CreditHandlerTransactionStatus.Failed;
            }
            creditHandler.SaveToDB(Transaction);
        }

        /// <summary>
        /// Submits the current transaction to the credit handler; the result arrives later through
        /// Transaction_PropertyChanged. With no transaction it only logs and submits nothing.
        /// </summary>
        public void GetInfo(bool reload = false)
        {
            sessionService.ActivityDetected(this, "StoredValueActivity - GetInfo");
            if (Transaction != null)
            {
                // Clears an offline flag that an earlier SetOffline may have left on this same
                // transaction.
                Transaction.Offline = false;
                // For a reload the stored-value fields are copied into a fresh transaction, and
                // SetTransaction moves the listener to it, so the new lookup's Status changes are
                // the ones reported.
                if (reload == true)
                {
                    TransactionData transaction = new TransactionData
                    {
                        TransactionType = TransactionType.StoredValue
                    };
                    transaction.CopyStoredValue(Transaction);
                    SetTransaction(transaction);
                }
                creditHandler.SubmitTransaction(Transaction);
            }
            else
            {
                logger.Error($"StoredValueActivity GetInfo - no existing transaction exists");
            }
        }
        /// <summary>
        /// Public so other code can pass it card data directly. GetCardDataType runs before
        /// CardType is checked; only stored-value cards start a lookup and others are logged.
        /// Exceptions are logged and not rethrown, because this runs as a device event handler.
        /// </summary>
        public void MagneticStripeReader_MagstripeScanned(object sender, CardData cardData)
        {
            sessionService.ActivityDetected(this, "StoredValueActivity MagStripeScanned");
            try
            {
                creditHandler.GetCardDataType(cardData);

                if (cardData.CardType == CardType.StoredValue)
                {
                    SetTransaction(new TransactionData
                    {
                        TransactionType = TransactionType.StoredValue,
                        TransactionMethod = TransactionMethod.Card,
                        CardSwipes = new List<CardData> { cardData }
                    });

                    GetInfo();
                }
                else
                {
                    logger.Warn("StoredValueActivity MagStripeScanned - Invalid CardType " + cardData.CardType.ToString());
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "StoredValueActivity MagStripeScanned - An unhandled exception has occurred");
            }
        }
        /// <summary>
        /// On a match the token data and the fingerprint's Id become Token and TokenIdentity of the
        /// lookup.
        /// </summary>
        public void FingerPrintScanner_FingerPrintScanned(object sender, FingerprintData fingerprintData)
        {
            try
            {
                sessionService.ActivityDetected(this, "StoredValueActivity FingerprintScanned");

                logger.Info("StoredValueActivity FingerprintScanned - Fingerprint scanned successfully, performing lookup");
                var fingerprint = fingerprintService.IdentifyFingerprint(fingerprintData.Fmd);

                if (fingerprint != null)
                {
                    logger.Info("StoredValueActivity FingerprintScanned - Successful scan & lookup - proceeding to checkout");

                    SetTransaction(new TransactionData
                    {
                        TransactionType = TransactionType.StoredValue,
                        TransactionMethod = TransactionMethod.Fingerprint,
                        Token = fingerprint.TokenData,
                        TokenIdentity = fingerprint.Id.ToString(),
                    });

                    GetInfo();
                }
                else
                {
                    sessionService.ActivityDetected(this, "StoredValueActivity - Fingerprint Lookup Failed");
                    logger.Warn("StoredValueActivity FingerprintScanned - FingerprintScanned - Successful scan, lookup, match failed");
                    // When the unmatched scan came from another caller, the activity stays open so
                    // the customer can try again.
                    if (sender is IIdleActivity)
                    {
                        // Handed on from the home screen, where no account is open: the focus goes back
                        sessionService.Complete(this);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "StoredValueActivity FingerprintScanned - An unhandled exception has occurred");
            }
        }
        /// <summary>
        /// Only barcodes the credit handler accepts as payment barcodes are looked up, and then
        /// only when the client has account management. A payment barcode on a client without it is
        /// dropped with no log entry.
        /// </summary>
        public void BarcodeScanner_BarcodeScanned(object sender, string barcode)
        {
            try
            {
                sessionService.ActivityDetected(this, "StoredValueActivity - BarcodeScanned");
                if (creditHandler.IsBarcodePayment(barcode))
                {
                    if (creditHandler.Client.HasAccountManagement())
                    {
                        logger.Info("StoredValueActivity BarcodeScanned - Account Barcode detected");

                        SetTransaction(new TransactionData
                        {
                            TransactionType = TransactionType.StoredValue,
                            TransactionMethod = TransactionMethod.Barcode,
                            Barcode = barcode
                        });

                        GetInfo();

                    }
                }
                else
                {
                    logger.Warn("StoredValueActivity BarcodeScanned  - Invalid (non-stored value) barcode Scanned " + barcode);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "StoredValueActivity BarcodeScanned - An unhandled exception has occurred");
            }
        }
        /// <summary>
        /// Reacts only to Status, and only to Success or Failed; any other status leaves the
        /// listener attached. On either outcome it detaches itself first, so the outcome event
        /// fires once per transaction. The status is read from Transaction, while the event carries
        /// the sender; SetTransaction keeps the listener on the current Transaction only, so these
        /// are the same object.
        /// </summary>
        private void Transaction_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
            {
                if (Transaction.Status == CreditHandlerTransactionStatus.Success)
                {
                    logger.Info("StoredValueActivity Transaction - GetInfo transaction succeeded");
                    Transaction.PropertyChanged -= Transaction_PropertyChanged;
                    var response = sender as TransactionData;

                    
                    // A null StoredValueInfo makes this comparison false, so such a success is
                    // reported as GetInfoSuccess.
                    if (response.StoredValueInfo?.StoredValueTransactionType == StoredValueTransactionType.Registration)
                    {
                        RegistrationSuccess?.Invoke(this, response);
                        
                    }
                    else
                    {
                        GetInfoSuccess?.Invoke(this, response);
                    }

                    return;
                }
                else if (Transaction.Status == CreditHandlerTransactionStatus.Failed)
                {
                    logger.Info("StoredValueActivity Transaction - GetInfo transaction failed");
                    Transaction.PropertyChanged -= Transaction_PropertyChanged;
                    var response = sender as TransactionData;

                    // Failures of registration, search, login for checkout and PIN recovery all go
                    // to RegistrationFailure; for example, a failed Search raises
                    // RegistrationFailure and not GetInfoFailure.
                    if (response.StoredValueInfo?.StoredValueTransactionType == StoredValueTransactionType.Registration ||
                        response.StoredValueInfo?.StoredValueTransactionType == StoredValueTransactionType.Search ||
                        response.StoredValueInfo?.StoredValueTransactionType == StoredValueTransactionType.LoginAccountForCheckout ||
                        response.StoredValueInfo?.StoredValueTransactionType == StoredValueTransactionType.RecoverPin)
                    {
                        RegistrationFailure?.Invoke(this, response);
                        return;
                    }
                    else
                    {
                        GetInfoFailure?.Invoke(this, response);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the client is VeCashCard or Demo; with any other client nothing happens.
        /// With register true the AccountId becomes the barcode and an account is created;
        /// otherwise the registrant's own Barcode is used and the account details are requested.
        /// SetTransaction runs before the client call so the listener is attached before the client
        /// can change Status.
        /// </summary>
        public void Register(AccountInfo newRegistrant, bool register)
        {
            if (creditHandler.Client is VeCashCard || creditHandler.Client is Demo)
            {
                TransactionData transaction = new TransactionData();
                transaction.StoredValueInfo = newRegistrant;
                if (register)
                {
                    transaction.Barcode = newRegistrant.AccountId;
                }
                else
                {
                    transaction.Barcode = newRegistrant.Barcode;
                }
                
                SetTransaction(transaction);
                if (register)
                {
                    if (creditHandler.Client is Demo d)
                    {
                        d.StoredValueVECardCreateAccount(transaction);
                    }
                    else
                    {
                        ((VeCashCard)creditHandler.Client).StoredValueVECardCreateAccount(transaction);
                    }
                }
                else
                {
                    if (creditHandler.Client is Demo dd)
                    {
                        dd.StoredValueVECardAccountInfoDetails(transaction);
                    }
                    else
                    {
                        ((VeCashCard)creditHandler.Client).StoredValueVECardAccountInfoDetails(transaction);
                    }
                }
            }            
        }

        /// <summary>
        /// Only StoredValueInfo and Barcode are carried into the new transaction; its other fields
        /// keep their defaults.
        /// </summary>
        public void UpdateInfo(TransactionData transaction)
        {
            if (creditHandler.Client is VeCashCard || creditHandler.Client is Demo)
            {
                TransactionData newTransaction = new TransactionData();
                newTransaction.StoredValueInfo = transaction.StoredValueInfo;
                newTransaction.Barcode = transaction.Barcode;

                SetTransaction(newTransaction);
                if (creditHandler.Client is Demo d)
                {
                    d.StoredValueVECardUpdateInfo(newTransaction);
                }
                else
                {
                    ((VeCashCard)creditHandler.Client).StoredValueVECardUpdateInfo(newTransaction);
                }
            }
        }

        /// <summary>
        /// Only for VeCashCard or Demo clients. For a login the search key is SearchEntry when it
        /// is set and AccountHolderId otherwise. For a search that is not a login, isAddingNewCard
        /// is set on the client before the search is sent. Failure is reported as
        /// RegistrationFailure.
        /// </summary>
        public void AccountSearch(AccountInfo searchRegistrant, bool Login)
        {

            if (creditHandler.Client is VeCashCard || creditHandler.Client is Demo)
            {
                TransactionData transaction = new TransactionData();
                transaction.StoredValueInfo = searchRegistrant;
                transaction.Barcode = searchRegistrant.AccountId;
                if (Login)
                {
                    if (searchRegistrant.SearchEntry != null)
                    {
                        transaction.StoredValueInfo.SearchEntry = searchRegistrant.SearchEntry;
                    }
                    else
                    {
                        transaction.StoredValueInfo.SearchEntry = searchRegistrant.AccountHolderId;
                    }
                }
                else
                {
                    if (creditHandler.Client is Demo d)
                    {
                        d.isAddingNewCard = true;
                    }
                    else
                    {
                        ((VeCashCard)creditHandler.Client).isAddingNewCard = true;
                    }
                }

                SetTransaction(transaction);
                if (creditHandler.Client is Demo dd)
                {
                    dd.StoredValueSearchAccount(transaction);
                }
                else
                {
                    ((VeCashCard)creditHandler.Client).StoredValueSearchAccount(transaction);
                }
                
            }             
        }

        /// <summary>
        /// Only for VeCashCard or Demo clients. The request carries StoredValueInfo alone, with no
        /// barcode.
        /// </summary>
        public void RecoverPin(AccountInfo accountInfo)
        {
            if (creditHandler.Client is VeCashCard || creditHandler.Client is Demo)
            {
                TransactionData transaction = new TransactionData();

                transaction.StoredValueInfo = accountInfo;
                
                SetTransaction(transaction);
                if (creditHandler.Client is Demo d)
                {
                    d.StoredValuePinRecover(transaction);
                }
                else
                {
                    ((VeCashCard)creditHandler.Client).StoredValuePinRecover(transaction);
                }

            }
        }

        /// <summary>
        /// Requires a non-null transaction, since the listener is added to it. Detaching from the
        /// previous transaction first means a late Status change on a replaced lookup raises no
        /// events.
        /// </summary>
        public void SetTransaction(TransactionData transaction)
        {
            if (Transaction != null)
            {
                Transaction.PropertyChanged -= Transaction_PropertyChanged;
            }

            Transaction = transaction;
            Transaction.PropertyChanged += Transaction_PropertyChanged;
        }

        /// <summary>
        /// After this GetInfo only logs an error until a new transaction is set.
        /// </summary>
        public void Complete()
        {
            IsCompleted = true;
            if (Transaction != null)
            {
                Transaction.PropertyChanged -= Transaction_PropertyChanged;
            }
            Transaction = null;
        }
    }
}
