// Stand-in for the Swipe client: payments through a Swipe payment terminal, which is not attached here.
// Every request ends on the offline path.
using NLog;
using Service.Configuration;
using Service.Device;

namespace Service.CreditHandler
{
    public class Swipe : CreditHandlerClient
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public Swipe(IDeviceService deviceService, CreditHandlerService creditHandlerService, IConfigurationService configurationService)
            : base(deviceService, creditHandlerService, configurationService)
        {
        }

        public void RebootTerminal()
        {
            logger.Warn("Swipe RebootTerminal - no Swipe terminal is attached");
        }

        protected override CreditHandlerTransactionStatus Process(TransactionData transaction)
        {
            transaction.TransactionResult = "Swipe terminal not reachable";
            return CreditHandlerTransactionStatus.Offline;
        }
    }
}
