/*
 * A device stub: Status always reports true, Start and Stop do nothing, and DeviceAlert is never
 * raised.
 */
using System;
using Service.Device;

namespace Ui.Kiosk
{
    public class NetworkTest: IDevice
    {
        public event EventHandler<DeviceAlertArgs> DeviceAlert;

        public void Start() { }

        public bool Status() { return true; }

        public void Stop() { }
    }
}
