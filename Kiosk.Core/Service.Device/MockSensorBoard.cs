/*
 * A switched-off sensor board: the door events never fire and GetTemperatures returns the caller's
 * dictionary unchanged, so no readings are added.
 */
using System;
using System.Collections.Generic;

namespace Service.Device
{
    public class MockSensorBoard : MockDevice, ISensorBoard
    {
        public event EventHandler DoorOpened;
        public event EventHandler DoorClosed;

        public Dictionary<int, decimal?> GetTemperatures(Dictionary<int, decimal?> temperatures)
        {
            return temperatures;
        }
    }
}
