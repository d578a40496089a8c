// Stand-in for the USAT client: card charges, releases and registrations through the USA Technologies ePort API,
// which cannot be reached from here. Every request ends on the offline path.
using Service.Configuration;
using Service.Device;

namespace Service.CreditHandler
{
    public class USAT : CreditHandlerClient
    {
        public USAT(IDeviceService deviceService, CreditHandlerService creditHandlerService, IConfigurationService configurationService)
            : base(deviceService, creditHandlerService, configurationService)
        {
        }

        protected override CreditHandlerTransactionStatus Process(TransactionData transaction)
        {
            transaction.TransactionResult = "USAT ePort API not reachable";
            return CreditHandlerTransactionStatus.Offline;
        }
    }
}
