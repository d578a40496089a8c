/*
 * Base contract of the devices DeviceService holds: start, stop, status and alerts.
 */
using System;

namespace Service.Device
{
    public interface IDevice
    {
        event EventHandler<DeviceAlertArgs> DeviceAlert;

        void Start();
        bool Status();
        void Stop();
    }
}
