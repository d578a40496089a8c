/*
 * Session activity that raises an event per device test result and can refresh the sensor board.
 */
using System;
using Ui.Kiosk;

namespace Service.Session
{
    public interface IDeviceTestsActivity : ISessionActivity
    {
        event EventHandler<DeviceTestResult> TestPerformed;

        void RefreshSensorBoard();
    }
}
