using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.Device
{
    // Stands in for the kiosk's RFID reader. It takes no input here.
    public class RfidReader : StandInDevice, IRfidReader
    {
        public static IRfidReader Factory(IConfigurationService configurationService, IDeviceService deviceService)
        {
            return configurationService.GetValue(SettingNames.DEVICES_RFIDREADERENABLED, false) ? new RfidReader() : new MockRfidReader();
        }
    }
}
