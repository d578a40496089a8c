/*
 * Takes cash from the bill validator and reloads it onto a stored-value account found by an
 * earlier lookup. The calls run in this order: Focus attaches the validator, SetInfoTransaction
 * supplies the account, Reload builds the reload transaction and enables acceptance, each bill
 * adds to the amount, and EndReload submits when money was taken. Transaction_PropertyChanged
 * reports the result and raises Completed. SetOffline passes the reload to the credit handler's
 * offline path, and Complete submits cash left without EndReload as offline, saves the accepted
 * bills and resets the state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataModel;
using DataModel.Repositories;
using NLog;
using Service.CreditHandler;
using Service.Device;
using Service.Session;

namespace Ui.Kiosk
{
    public class StoredValueCashReloadActivity : IStoredValueCashReloadActivity, ISessionActivity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// transaction is the reload being built; infoTransaction is the lookup result it is built
        /// from; bills holds the bills accepted for this reload until Complete saves them.
        /// </summary>
        private TransactionData transaction;
        public TransactionData infoTransaction;
        private List<Bill> bills = new List<Bill>();

        private readonly ISessionService sessionService;
        private readonly IDeviceService deviceService;
        private readonly ICreditHandlerService creditHandler;
        private readonly IEquipmentRepository equipmentRepository;

        private IBillValidator billValidator;
        /// <summary>
        /// True from the first accepted bill until EndReload or Complete; Complete uses it to find
        /// cash taken without EndReload.
        /// </summary>
        private bool canSubmit;

        public event EventHandler<TransactionData> BillInserted;
        public event EventHandler<TransactionData> CashReloadSuccess;
        public event EventHandler<TransactionData> CashReloadFailure;

        public event EventHandler Completed;

        public bool IsCompleted { get; set; }
        public bool IsFocused { get; set; }
        public bool IsAcceptanceEnabled { get; set; }

        public bool HasTimer
        { 
            get { return true; }
        }
        public TransactionData TransactionForManual { get; set; }

        public StoredValueCashReloadActivity(ISessionService sessionService, IDeviceService deviceService, ICreditHandlerService creditHandler, IEquipmentRepository equipmentRepository)
        {
            this.sessionService = sessionService;
            this.deviceService = deviceService;
            this.creditHandler = creditHandler;
            this.equipmentRepository = equipmentRepository;
            IsCompleted = true;
        }
        /// <summary>
        /// Needs Focus first, where billValidator is set. Acceptance is turned off so no bill is
        /// taken while this screen is not shown.
        /// </summary>
        public void Unfocus()
        {
            logger.Info("StoredValueCashReloadActivity Unfocus - Detaching BV");
            IsFocused = false;
            billValidator.DisableAcceptance();
            billValidator.BillInserted -= BillValidator_BillInserted;
        }
        /// <summary>
        /// Acceptance is not enabled here; Reload does that. IsCompleted stays false until
        /// Complete.
        /// </summary>
        public void Focus()
        {
            logger.Info("StoredValueCashReloadActivity Focus - Attaching BV");
            billValidator = deviceService.GetDevice<IBillValidator>();
            billValidator.BillInserted += BillValidator_BillInserted;

            IsFocused = true;
            IsCompleted = false;
        }
        public void SetInfoTransaction(TransactionData infoTransaction)
        {
            this.infoTransaction = infoTransaction;
        }
        /// <summary>
        /// Requires SetInfoTransaction and Focus to have run, since infoTransaction and
        /// billValidator are used directly. TransactionForManual points to the same reload object.
        /// </summary>
        public void Reload()
        {
            sessionService.ActivityDetected(this, "StoredValueCashReloadActivity Reload - Attempting to start Reload");

            if (infoTransaction.StoredValueInfo != null)
            {
                bills = new List<Bill>();

                transaction = new TransactionData
                {
                    TransactionType = TransactionType.StoredValueReload,
                    StoredValueInfo = infoTransaction.StoredValueInfo
                };
                transaction.CopyStoredValue(infoTransaction);

                transaction.TransactionMethod = TransactionMethod.Cash;
                billValidator.EnableAcceptance();
                IsAcceptanceEnabled = true;
                TransactionForManual = transaction;
            }
            else
            {
                logger.Error($"StoredValueCashReloadActivity Reload - Missing StoredValueCard Info - Out of Sequence");
            }
        }

        /// <summary>
        /// Blocks the calling thread for 2000 ms; the bill handler is detached only afterwards, so
        /// a bill reported during the wait still counts. With a zero amount nothing is submitted
        /// and Completed is raised at once. Otherwise the listener is attached before submitting so
        /// no Status change is missed. For example, two 5.00 bills give 10.00 and are submitted.
        /// </summary>
        public void EndReload()
        {
            Task.Delay(2000).Wait();

            canSubmit = false;
            billValidator.DisableAcceptance();
            billValidator.BillInserted -= BillValidator_BillInserted;

            if (transaction.ReloadAmount > 0.00M)
            {
                transaction.PropertyChanged += Transaction_PropertyChanged;
                creditHandler.SubmitTransaction(transaction);
            }
            else
            {
                Completed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises both ReloadAmount and the shown Balance; a 20.00 bill on a 5.00 balance gives
        /// Balance 25.00 and ReloadAmount 20.00. Each bill first records the transaction's Id.
        /// </summary>
        private void BillValidator_BillInserted(object sender, BillValidatorEventArgs e)
        {
            sessionService.ActivityDetected(this, "StoredValueCashReloadActivity BillInserted - Denomination:" + e.Denomination.ToString("c"));
            transaction.ReloadAmount += e.Denomination;
            transaction.StoredValueInfo.Balance += e.Denomination;
            bills.Add(new Bill { Denomination = e.Denomination, AcceptedDate = DateTime.Now, TransactionId = transaction.Id.ToString() });

            canSubmit = true;
            BillInserted?.Invoke(this, transaction);
        }

        /// <summary>
        /// On success the bills are restamped with the handler's TransactionId; after a failure
        /// they keep the Id. Both outcomes detach the listener and raise Completed.
        /// </summary>
        private void Transaction_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
            {
                if (transaction.Status == CreditHandlerTransactionStatus.Success)
                {
                    CashReloadSuccess?.Invoke(this, transaction);
                    bills.ForEach(x => x.TransactionId = transaction.TransactionId);
                    transaction.PropertyChanged -= Transaction_PropertyChanged;

                    Completed?.Invoke(this, EventArgs.Empty);
                }
                else if (transaction.Status == CreditHandlerTransactionStatus.Failed)
                {
                    sessionService.ActivityAlert("CashReloadFailure", "StoredValueCashReloadActivity - Cash Reload Failure");
                    CashReloadFailure?.Invoke(this, transaction);
                    transaction.PropertyChanged -= Transaction_PropertyChanged;

                    Completed?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        private void SaveBillsToDB()
        {
            equipmentRepository.UpsertBills(bills);
        }
        public decimal GetTotalReloadAmount()
        {
            return transaction.ReloadAmount;
        }

        /// <summary>
        /// Detaching first means a later Status change raises neither reload event.
        /// </summary>
        public void SetOffline()
        {
            transaction.Offline = true;
            transaction.PropertyChanged -= Transaction_PropertyChanged;

            creditHandler.ReloadOffline(transaction);

            Completed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// canSubmit still true means bills were taken but EndReload never ran; the reload is then
        /// marked offline, submitted and also passed to ReloadOffline. The bills are saved before
        /// the list is cleared.
        /// </summary>
        public void Complete()
        {
            if (canSubmit)
            {
                logger.Warn("StoredValueCashReloadActivity Complete - User has inserted bills but has not indicated they are done - submitting as offline");
                transaction.Offline = true;
                creditHandler.SubmitTransaction(transaction);
                creditHandler.ReloadOffline(transaction);
            }
            
            IsCompleted = true;
            transaction = null;
            infoTransaction = null;

            SaveBillsToDB();
            bills.Clear();
            canSubmit = false;
        }
    }
}
