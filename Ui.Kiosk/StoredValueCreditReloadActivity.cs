/*
 * Drives a stored-value reload paid by card. The caller gives the account lookup with
 * SetInfoTransaction and the amount with SetReloadAmount. After that, Focus attaches the card
 * reader, and a CastlesPay client's swipes if that is the client. A usable swipe builds
 * Transaction and raises ValidMsrSwipe. Reload submits it and watches its Status, then raises
 * success or failure followed by Completed. SetOffline and SetTransactionTimedOut are the other
 * two ways to end. Complete clears the transaction, the lookup and the amount for the next use.
 */
using System;
using DataModel;
using NLog;
using Service.CreditHandler;
using Service.Device;
using Service.Session;

namespace Ui.Kiosk
{
    public class StoredValueCreditReloadActivity : IStoredValueCreditReloadActivity, ISessionActivity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The account lookup the swipe handler copies from; while it is null, or lacks
        /// StoredValueInfo, every swipe is rejected.
        /// </summary>
        private TransactionData infoTransaction;
        /// <summary>
        /// Copied into Transaction at swipe time, so it must be set before the card is swiped; it
        /// is 0 until then and again after Complete.
        /// </summary>
        private decimal reloadAmount;

        private readonly ISessionService sessionService;
        private readonly IDeviceService deviceService;
        private readonly ICreditHandlerService creditHandler;

        private IMagneticStripeReader magneticStripeReader;

        public event EventHandler ValidMsrSwipe;
        public event EventHandler<CardReadErrorTypes> CardReadError;
        public event EventHandler<TransactionData> CreditReloadSuccess;
        public event EventHandler<TransactionData> CreditReloadFailure;

        public event EventHandler Completed;

        /// <summary>
        /// Null until a usable swipe and again after Complete. Reload, SetOffline and
        /// SetTransactionTimedOut all use it, so each one needs a swipe first.
        /// </summary>
        public TransactionData Transaction { get; private set; }
        public bool IsCompleted { get; set; }
        public bool IsFocused { get; set; }

        public bool HasTimer
        {
            get { return true; }
        }

        public StoredValueCreditReloadActivity(ISessionService sessionService, IDeviceService deviceService, ICreditHandlerService creditHandler)
        {
            this.sessionService = sessionService;
            this.deviceService = deviceService;
            this.creditHandler = creditHandler;
            IsCompleted = true;
        }

        public void Focus()
        {
            logger.Info("StoredValueCreditReloadActivity Focus - Attaching MSR");
            magneticStripeReader = deviceService.GetDevice<IMagneticStripeReader>();
            magneticStripeReader.CardRead += MagneticStripeReader_MagstripeScanned;
            magneticStripeReader.CardReadError += MagneticStripeReader_CardReadError;

            if (creditHandler.Client is CastlesPay)
            {
                ((CastlesPay)creditHandler.Client).CardSwiped += MagneticStripeReader_MagstripeScanned;
            }

            IsFocused = true;
            IsCompleted = false;
        }

        public void Unfocus()
        {
            logger.Info("StoredValueCreditReloadActivity Unfocus - Detaching MSR");
            IsFocused = false;
            if (magneticStripeReader != null)
            {
                magneticStripeReader.CardRead -= MagneticStripeReader_MagstripeScanned;
                magneticStripeReader.CardReadError -= MagneticStripeReader_CardReadError;
            }

            if (creditHandler.Client is CastlesPay)
            {
                ((CastlesPay)creditHandler.Client).CardSwiped -= MagneticStripeReader_MagstripeScanned;
            }
        }

        public void SetInfoTransaction(TransactionData infoTransaction)
        {
            this.infoTransaction = infoTransaction;
        }

        public void SetReloadAmount(decimal amount)
        {
            reloadAmount = amount;
        }

        private void MagneticStripeReader_MagstripeScanned(object sender, CardData cardData)
        {
            sessionService.ActivityDetected(this, "StoredValueCreditReloadActivity MagStripeScanned");
            try
            {
                creditHandler.GetCardDataType(cardData);

                // Unlike the registration screen, this check ignores the card type. Masked track 2
                // and a lookup with StoredValueInfo are enough. Otherwise the swipe is only
                // logged, and no event reaches listeners.
                if (!string.IsNullOrEmpty(cardData.Track2Masked) && infoTransaction?.StoredValueInfo != null)
                {
                    Transaction = new TransactionData
                    {
                        TransactionType = TransactionType.StoredValueReload,
                        StoredValueInfo = infoTransaction.StoredValueInfo
                    };
                    // The fields set after this call (method, card swipe, amount) keep the values
                    // given here, whatever the copy assigns.
                    Transaction.CopyStoredValue(infoTransaction);

                    Transaction.TransactionMethod = TransactionMethod.Card;
                    Transaction.CardSwipes.Clear();
                    Transaction.CardSwipes.Add(cardData);
                    // Each usable swipe replaces Transaction as a whole, so swiping again before
                    // Reload drops the earlier card.
                    Transaction.ReloadAmount = reloadAmount;

                    ValidMsrSwipe?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    logger.Error("StoredValueCreditReloadActivity MagStripeScanned - Missing Track2 Mask Data or StoredValueCard Info");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "StoredValueCreditReloadActivity MagStripeScanned - An unhandled exception has occurred");
            }
        }

        private void MagneticStripeReader_CardReadError(object sender, CardReadErrorTypes e)
        {
            CardReadError?.Invoke(this, e);
        }

        public void Reload()
        {
            sessionService.ActivityDetected(this, "StoredValueCreditReloadActivity Reload - Submitting Reload");
            // The handler is attached before submitting so that a Status change made during
            // SubmitTransaction is not missed.
            Transaction.PropertyChanged += Transaction_PropertyChanged;
            creditHandler.SubmitTransaction(Transaction);
        }

        private void Transaction_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Status matters here. Any status other than Success or Failed raises nothing and
            // leaves the handler attached for the next change.
            if (e.PropertyName == "Status")
            {
                var transaction = (TransactionData)sender;
                if (transaction.Status == CreditHandlerTransactionStatus.Success)
                {
                    // Detaching first means a later Status change on this transaction cannot raise
                    // a second result.
                    transaction.PropertyChanged -= Transaction_PropertyChanged;
                    CreditReloadSuccess?.Invoke(this, transaction);

                    Completed?.Invoke(this, EventArgs.Empty);
                }
                else if (transaction.Status == CreditHandlerTransactionStatus.Failed)
                {
                    transaction.PropertyChanged -= Transaction_PropertyChanged;
                    sessionService.ActivityAlert("CreditReloadFailure", "StoredValueCreditReloadActivity - Credit Reload Failure");
                    CreditReloadFailure?.Invoke(this, transaction);

                    Completed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void SetOffline()
        {
            // The handler is removed before ReloadOffline, so a Status change made there raises
            // neither success nor failure; Completed is then raised here directly.
            Transaction.Offline = true;
            Transaction.PropertyChanged -= Transaction_PropertyChanged;

            creditHandler.ReloadOffline(Transaction);

            Completed?.Invoke(this, EventArgs.Empty);
        }

        public void SetTransactionTimedOut()
        {
            logger.Warn("StoredValueCreditReloadActivity SetTransactionTimedOut - Credit reload timed out");

            Transaction.PropertyChanged -= Transaction_PropertyChanged;
            // Canceled is set after detaching, so this change never reaches
            // Transaction_PropertyChanged, and the canceled transaction is saved as it stands.
            Transaction.Status = CreditHandlerTransactionStatus.Canceled;
            creditHandler.SaveToDB(Transaction);

            Completed?.Invoke(this, EventArgs.Empty);
        }

        public void Complete()
        {
            IsCompleted = true;
            // With the lookup null again, any swipe is rejected until SetInfoTransaction supplies
            // a new one.
            Transaction = null;
            infoTransaction = null;
            reloadAmount = 0;
        }
    }
}
