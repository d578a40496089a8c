/*
 * Redeems a promo code against a stored-value account. While focused, each barcode scan is passed
 * on unchanged as BarcodeScanned. Redeem builds a reload transaction that carries the code and
 * copies the lookup given by SetInfoTransaction into it. It then submits the transaction and
 * watches its Status. Success raises Completed and then RedeemPromoSuccess. Failure raises an
 * alert and RedeemPromoFailure but not Completed, so the activity stays open for another try.
 */
using System;
using DataModel;
using NLog;
using Service.CreditHandler;
using Service.Device;
using Service.Session;

namespace Ui.Kiosk
{
    public class StoredValueRedeemPromoActivity : IStoredValueRedeemPromoActivity, ISessionActivity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The transaction last submitted by Redeem; each call replaces it and Complete clears it.
        /// </summary>
        private TransactionData transaction;
        private TransactionData infoTransaction;

        private readonly ISessionService sessionService;
        private readonly ICreditHandlerService creditHandler;
        private readonly IDeviceService deviceService;

        private IBarcodeScanner barcodeScanner;

        public event EventHandler<string> BarcodeScanned;
        public event EventHandler<TransactionData> RedeemPromoSuccess;
        public event EventHandler<TransactionData> RedeemPromoFailure;

        public event EventHandler Completed;

        public bool IsCompleted { get; set; }
        public bool IsFocused { get; set; }

        public bool HasTimer
        {
            get { return true; }
        }

        public StoredValueRedeemPromoActivity(ISessionService sessionService, ICreditHandlerService creditHandler, IDeviceService deviceService)
        {
            this.sessionService = sessionService;
            this.creditHandler = creditHandler;
            this.deviceService = deviceService;
            IsCompleted = true;
        }

        public void Focus()
        {
            logger.Info("StoredValueRedeemPromoActivity Focus - Attaching BCS");
            barcodeScanner = deviceService.GetDevice<IBarcodeScanner>();
            barcodeScanner.BarcodeScanned += BarcodeScanner_BarcodeScanned;

            IsFocused = true;
            IsCompleted = false;
        }

        public void Unfocus()
        {
            logger.Info("StoredValueRedeemPromoActivity Unfocus - Detaching BCS");
            IsFocused = false;
            if (barcodeScanner != null)
            {
                barcodeScanner.BarcodeScanned -= BarcodeScanner_BarcodeScanned;
            }
        }

        public void SetInfoTransaction(TransactionData infoTransaction)
        {
            this.infoTransaction = infoTransaction;
        }

        private void BarcodeScanner_BarcodeScanned(object sender, string barcode)
        {
            sessionService.ActivityDetected(this, "StoredValueRedeemPromoActivity BarcodeScanned");
            // Scanning only reports the code; nothing is redeemed until Redeem is called with it.
            BarcodeScanned?.Invoke(this, barcode);
        }

        public void Redeem(string promoCode)
        {
            sessionService.ActivityDetected(this, "StoredValueRedeemPromoActivity Redeem - Submitting Promo Code");

            // A fresh transaction per call, so a retry after a failure starts from a new Status
            // and does not reuse the failed one.
            transaction = new TransactionData
            {
                TransactionType = TransactionType.StoredValueReload,
                PromoCode = promoCode
            };
            // Reads the lookup from SetInfoTransaction. After Complete that lookup is null, so
            // SetInfoTransaction has to supply a new one before the next Redeem.
            transaction.CopyStoredValue(infoTransaction);

            // Attached before submitting so that a Status change made inside SubmitTransaction
            // still reaches the handler.
            transaction.PropertyChanged += Transaction_PropertyChanged;
            creditHandler.SubmitTransaction(transaction);
        }

        private void Transaction_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
            {
                var response = (TransactionData)sender;
                if (response.Status == CreditHandlerTransactionStatus.Success)
                {
                    response.PropertyChanged -= Transaction_PropertyChanged;
                    Completed?.Invoke(this, EventArgs.Empty);
                    // Completed is raised before RedeemPromoSuccess, so Completed listeners run
                    // before the result is delivered.
                    RedeemPromoSuccess?.Invoke(this, response);
                }
                else if (response.Status == CreditHandlerTransactionStatus.Failed)
                {
                    // The handler is removed on failure as well. A later Redeem attaches it to its
                    // own new transaction, and Redeem can be called again with another code.
                    response.PropertyChanged -= Transaction_PropertyChanged;
                    sessionService.ActivityAlert("RedeemPromoFailure", "StoredValueRedeemPromoActivity - Redeem Promo Failure");
                    RedeemPromoFailure?.Invoke(this, response);
                }
            }
        }

        public void Complete()
        {
            IsCompleted = true;
            transaction = null;
            infoTransaction = null;
        }
    }
}
