using System.Collections.Generic;
using System.Windows.Media;
using Service.Device;

namespace Ui.Kiosk
{
    // The colours of a device test on the device test screen (C# 14 extension members: DeviceTest is in Kiosk.Core, which has no WPF).
    public static class DeviceTestColors
    {
        // Indexed by (int)TestStatus: UNTESTED, IGNORE, OPTIONAL, PASSED, FAILED, INCOMPLETE, RUNNING.
        private static readonly Brush[] statusColors =
        {
            Brushes.Black, Brushes.Gray, Brushes.Gray, Brushes.Green, Brushes.Red, Brushes.DarkOrange, Brushes.Blue
        };

        extension(DeviceTest device)
        {
            public Brush OnlineColor => device.Online ? Brushes.Green : Brushes.Red;
            // The cast needs TestStatus values 0 to 6 in the order listed above. A status past
            // RUNNING, or one with no brush here, throws IndexOutOfRangeException.
            public Brush StatusColor => statusColors[(int)device.Status];
            public IEnumerable<Brush> StatusColors => statusColors;
        }
    }
}
