// Stand-in for the Heartland handler: checks of the Heartland Portico gateway and of the "hercules" stored-value network,
// which cannot be reached from here. Every check answers "Failed" (not "Pass" nor "Timed Out").
using System.Collections.Generic;
using Service.Configuration;
using Service.CreditHandler;

namespace Service.Middleware.Handlers
{
    public class Heartland
    {
        private const string UNREACHABLE = "Heartland Portico not reachable";

        public Heartland(IConfigurationService configurationService, ICreditHandlerService creditHandlerService)
        {
        }

        public Dictionary<string, string> StoredValueAccountDetailsNetwork(TransactionData transaction)
        {
            return new Dictionary<string, string> { { "Failed", UNREACHABLE } };
        }

        public Dictionary<string, string> TestHeartlandCredentials()
        {
            return new Dictionary<string, string> { { "Failed", UNREACHABLE } };
        }
    }
}
