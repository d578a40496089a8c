using System.Collections.Generic;

namespace Service.Device
{
    public class MockSensorBoard : MockDevice, ISensorBoard
    {
        public Dictionary<int, decimal?> GetTemperatures(Dictionary<int, decimal?> temperatures)
        {
            return temperatures;
        }
    }
}
