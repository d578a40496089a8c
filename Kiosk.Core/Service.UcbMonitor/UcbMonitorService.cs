/*
 * Keeps one running cash credit. AddCredit adds to it, AdjustCredit overwrites it, and Credit
 * reads it, each under creditLock so that calls from different threads do not interleave.
 */
using System;
using NLog;
using Service.Configuration;
using Service.Device;

namespace Service.UcbMonitor
{
    /// <summary>
    /// Keeps the customer's cash credit: bills add to it, a cash checkout leaves what is over (no change is given).
    /// </summary>
    public class UcbMonitorService : IUcbMonitorService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly object creditLock = new object();
        private decimal credit;

        public event EventHandler ServiceStarted;

        public decimal Credit
        {
            get
            {
                lock (creditLock)
                {
                    return credit;
                }
            }
        }

        public UcbMonitorService(IDeviceService deviceService, IConfigurationService configurationService)
        {
        }

        public void Start()
        {
            logger.Info("UcbMonitorService Start");
            ServiceStarted?.Invoke(this, EventArgs.Empty);
        }

        public void AddCredit(decimal amount)
        {
            lock (creditLock)
            {
                // Example: adding 5.00 and then 10.00 leaves a credit of 15.00; a negative amount
                // lowers it.
                credit += amount;
                logger.Info($"UcbMonitorService - {amount:c} added, credit {credit:c}");
            }
        }

        public void AdjustCredit(decimal credit)
        {
            lock (creditLock)
            {
                // The parameter shadows the field, hence this.credit; the value replaces the
                // balance outright, so passing 0 clears it.
                this.credit = credit;
                logger.Info($"UcbMonitorService - credit set to {credit:c}");
            }
        }
    }
}
