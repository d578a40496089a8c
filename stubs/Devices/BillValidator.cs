using System;
using System.Globalization;
using System.Linq;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.Device
{
    // Stands in for the kiosk's bill validator. Bills come only through CashPayment (the manual entry panel) and are
    // taken only while acceptance is enabled, and only as real bill denominations.
    public class BillValidator : StandInDevice, IBillValidator
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private static readonly int[] denominations = { 1, 2, 5, 10, 20, 50, 100 };

        private volatile bool accepting;

        public event EventHandler<BillValidatorEventArgs> BillInserted;

        public static IBillValidator Factory(IConfigurationService configurationService, IDeviceService deviceService)
        {
            return configurationService.GetValue(SettingNames.DEVICES_BILLVALIDATORENABLED, false) ? new BillValidator() : new MockBillValidator();
        }

        public void EnableAcceptance()
        {
            accepting = true;
        }

        public void DisableAcceptance()
        {
            accepting = false;
        }

        // amount: the bill's value in dollars, such as "5", "5.00" or "$5".
        public void CashPayment(string amount)
        {
            if (!decimal.TryParse(amount?.Trim().TrimStart('$'), NumberStyles.Number, CultureInfo.InvariantCulture, out var value)
                || !denominations.Contains((int)value) || value != (int)value)
            {
                logger.Warn("Bill refused, not a bill: " + amount);
                return;
            }

            if (!accepting)
            {
                logger.Warn("Bill refused, acceptance is disabled: " + amount);
                return;
            }

            logger.Info("Bill accepted: $" + (int)value);
            var args = new BillValidatorEventArgs { Denomination = (int)value };
            Raise(() => BillInserted?.Invoke(this, args));
        }
    }
}
