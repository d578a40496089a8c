using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.Device
{
    // Stands in for the kiosk's UCB (the controller board that the UCB monitor watches). It takes no input here.
    public class UCB : StandInDevice, IUcb
    {
        public static IUcb Factory(IConfigurationService configurationService, IDeviceService deviceService)
        {
            return configurationService.GetValue(SettingNames.DEVICES_UCBENABLED, false) ? new UCB() : new MockUCB();
        }
    }
}
