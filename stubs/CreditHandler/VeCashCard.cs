// Stand-in for the VeCashCard client: stored-value accounts on the VeCashCard account server, which cannot be reached
// from here. Payments end on the offline path, account requests (registration, login, details, update, PIN recovery) fail.
using Service.Configuration;
using Service.Device;

namespace Service.CreditHandler
{
    public class VeCashCard : CreditHandlerClient
    {
        private const string UNREACHABLE = "VeCashCard account server not reachable";

        public bool isAddingNewCard { get; set; }

        public string ResultMessage { get; private set; }

        public VeCashCard(IDeviceService deviceService, CreditHandlerService creditHandlerService, IConfigurationService configurationService)
            : base(deviceService, creditHandlerService, configurationService)
        {
        }

        public override bool HasAccountManagement()
        {
            return true;
        }

        public void StoredValueVECardCreateAccount(TransactionData transaction)
        {
            Unreachable(transaction);
        }

        public void StoredValueVECardAccountInfoDetails(TransactionData transaction)
        {
            Unreachable(transaction);
        }

        public void StoredValueVECardUpdateInfo(TransactionData transaction)
        {
            Unreachable(transaction);
        }

        public void StoredValueSearchAccount(TransactionData transaction)
        {
            isAddingNewCard = false;
            Unreachable(transaction);
        }

        public void StoredValuePinRecover(TransactionData transaction)
        {
            Unreachable(transaction);
        }

        protected override CreditHandlerTransactionStatus Process(TransactionData transaction)
        {
            transaction.TransactionResult = UNREACHABLE;
            return CreditHandlerTransactionStatus.Offline;
        }

        private void Unreachable(TransactionData transaction)
        {
            ResultMessage = UNREACHABLE;
            creditHandlerService.RunAsync(transaction, () => creditHandlerService.Settle(transaction, Process(transaction)));
        }
    }
}
