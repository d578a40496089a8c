using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.Device
{
    // Stands in for the Castles payment terminal. It takes no input here.
    public class CastlesTerminal : StandInDevice, ICastlesTerminal
    {
        public string SerialNumber => "CASTLES-STANDIN";

        public static ICastlesTerminal Factory(IConfigurationService configurationService, IDeviceService deviceService)
        {
            return configurationService.GetValue(SettingNames.DEVICES_CASTLESTERMINALENABLED, false) ? new CastlesTerminal() : new MockCastlesTerminal();
        }
    }
}
