/*
 * Gives callers each sensor's temperature, two events for countdowns and locks, and a way to
 * unlock a locked monitor.
 */
using System;
using System.Collections.Generic;

namespace Service.TemperatureMonitor
{
    public interface ITemperatureMonitorService
    {
        event EventHandler<int> CountDownStart;
        event EventHandler<int> TemperatureLocked;

        IEnumerable<TemperatureMonitor> TemperatureMonitors { get; }

        Dictionary<int, decimal?> GetTemperatures();
        void ResetTempSensorLock(int id);
    }
}
