using NLog;

namespace Service.Device
{
    // Stands in for the Ingenico UC285 card terminal (magnetic stripe, chip and contactless). Only its stripe reader is
    // stood in for (swipes through ManualCreditPayment); it reports no contactless reader, so no EMV payment starts.
    public class IngenicoUC285 : MagneticStripeReader, IEmvReader
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        // Lets a card be swiped while the terminal is set up for chip and contactless payments.
        public bool MsrFallbackEnabled { get; set; }

        public override string GetSerialNumber()
        {
            return "UC285-STANDIN";
        }

        public bool IsNFCEnabled()
        {
            return false;
        }

        public void StartEmv(decimal amount)
        {
            logger.Info("EMV payment started for " + amount);
        }

        public void StopEmv()
        {
            logger.Info("EMV payment stopped");
        }

        public void RebootTerminal()
        {
            logger.Info("Terminal rebooted");
        }
    }
}
