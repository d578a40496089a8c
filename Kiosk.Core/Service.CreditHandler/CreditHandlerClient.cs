using System;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Device;

namespace Service.CreditHandler
{
    // The processor behind the credit handler, chosen by CREDITHANDLER_CLIENT.
    public abstract class CreditHandlerClient
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        protected readonly IDeviceService deviceService;
        protected readonly CreditHandlerService creditHandlerService;
        protected readonly IConfigurationService configurationService;

        protected CreditHandlerClient(IDeviceService deviceService, CreditHandlerService creditHandlerService, IConfigurationService configurationService)
        {
            this.deviceService = deviceService;
            this.creditHandlerService = creditHandlerService;
            this.configurationService = configurationService;
        }

        public static CreditHandlerClient Factory(IDeviceService deviceService, CreditHandlerService creditHandlerService, IConfigurationService configurationService)
        {
            // An unset setting means Demo.
            string name = configurationService.GetValue(SettingNames.CREDITHANDLER_CLIENT) ?? "Demo";
            logger.Info($"CreditHandlerClient Factory - client {name}");
            // The name is trimmed and compared without regard to case, so " usat " selects USAT.
            switch (name.Trim().ToUpperInvariant())
            {
                case "CASTLESPAY":
                    return new CastlesPay(deviceService, creditHandlerService, configurationService);
                case "SWIPE":
                    return new Swipe(deviceService, creditHandlerService, configurationService);
                case "VECASHCARD":
                    return new VeCashCard(deviceService, creditHandlerService, configurationService);
                case "USAT":
                    return new USAT(deviceService, creditHandlerService, configurationService);
                case "DEMO":
                    return new Demo(deviceService, creditHandlerService, configurationService);
                default:
                    // An unrecognised name runs Demo with only a warning, rather than failing at
                    // startup.
                    logger.Warn($"CreditHandlerClient Factory - unknown client {name}, using Demo");
                    return new Demo(deviceService, creditHandlerService, configurationService);
            }
        }

        // The kiosk can look accounts up (stored value, fingerprints) with this processor.
        public virtual bool HasAccountManagement()
        {
            return false;
        }

        // A payment terminal drives the payment: no card data from the kiosk, no kiosk-side timeout.
        public virtual bool DeviceDriven()
        {
            return false;
        }

        // Sends a transaction to the processor and waits for the answer (also retries a pending offline sale).
        public void ProcessTransaction(TransactionData transaction)
        {
            // Runs on the caller's thread, unlike SubmitTransaction, which answers from a worker.
            transaction.Status = Execute(transaction);
        }

        /// <summary>
        /// An exception from Process becomes Offline. Settle then books it as a stored offline card
        /// sale or turns it into Canceled or Failed.
        /// </summary>
        internal CreditHandlerTransactionStatus Execute(TransactionData transaction)
        {
            CreditHandlerTransactionStatus status;
            try
            {
                status = Process(transaction);
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"{GetType().Name} - transaction {transaction.Id} could not be processed");
                transaction.TransactionResult = ex.Message;
                status = CreditHandlerTransactionStatus.Offline;
            }
            // Settle runs on the error path too, so an unreachable processor still gets the
            // offline handling.
            return creditHandlerService.Settle(transaction, status);
        }

        // The processor's answer: Approved/Canceled for charges and releases, Success/Failed for stored-value requests,
        // Offline when the processor could not be reached.
        protected abstract CreditHandlerTransactionStatus Process(TransactionData transaction);

        // The processor knows this card number, barcode or token as an account.
        internal virtual bool IsAccountIdentity(string identity)
        {
            // By default no identity counts as an account, so only the configured prefixes mark
            // stored-value numbers.
            return false;
        }
    }
}
