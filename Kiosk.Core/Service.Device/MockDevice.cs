using System;

namespace Service.Device
{
    // A device that is switched off: it never reports input and is never online. The UI hides the jobs of a Mock device.
    public abstract class MockDevice : IDevice
    {
        public event EventHandler<DeviceAlertArgs> DeviceAlert;

        public void Start()
        {
        }

        public bool Status()
        {
            // Always false, whatever Start or Stop did.
            return false;
        }

        public void Stop()
        {
        }
    }
}
