using System;
using System.Threading.Tasks;

namespace Service.Device
{
    // Base of the stand-ins for the kiosk's physical devices, which are absent here: online once started, and the input
    // given to a stand-in is raised to the subscribers on a worker thread, as a device driver does.
    public abstract class StandInDevice : IDevice
    {
        private volatile bool started;

        public event EventHandler<DeviceAlertArgs> DeviceAlert;

        public void Start()
        {
            started = true;
        }

        public bool Status()
        {
            return started;
        }

        public void Stop()
        {
            started = false;
        }

        protected static void Raise(Action raise)
        {
            Task.Run(raise);
        }
    }
}
