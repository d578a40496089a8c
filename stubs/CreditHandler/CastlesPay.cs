// Stand-in for the CastlesPay client: payments through a Castles payment terminal, which is not attached here.
// No card is ever read from it (CardSwiped is never raised) and every request ends on the offline path.
using System;
using NLog;
using Service.Configuration;
using Service.Device;

namespace Service.CreditHandler
{
    public class CastlesPay : CreditHandlerClient
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public event EventHandler<CardData> CardSwiped;

        public CastlesPay(IDeviceService deviceService, CreditHandlerService creditHandlerService, IConfigurationService configurationService)
            : base(deviceService, creditHandlerService, configurationService)
        {
        }

        public void ClearCardSwipe()
        {
        }

        public void RebootTerminal()
        {
            logger.Warn("CastlesPay RebootTerminal - no Castles terminal is attached");
        }

        protected override CreditHandlerTransactionStatus Process(TransactionData transaction)
        {
            transaction.TransactionResult = "Castles terminal not reachable";
            return CreditHandlerTransactionStatus.Offline;
        }
    }
}
