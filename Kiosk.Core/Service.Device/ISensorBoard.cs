using System;
using System.Collections.Generic;

namespace Service.Device
{
    /// <summary>
    /// MockSensorBoard returns the dictionary unchanged, so a caller gets back only what it put in.
    /// </summary>
    public interface ISensorBoard : IDevice
    {
        // Fills the given dictionary with the temperature (°F) of each sensor by number, null for a sensor that gives none, and returns it.
        Dictionary<int, decimal?> GetTemperatures(Dictionary<int, decimal?> temperatures);

        // Raised by the door sensor when the kiosk door opens or closes.
        event EventHandler DoorOpened;
        event EventHandler DoorClosed;
    }
}
