using System;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.Device
{
    // Stands in for the Nayax card terminal. It opens and cancels info sessions, but no card is ever presented here.
    public class NayaxTerminal : StandInDevice, INayaxTerminal
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public event EventHandler<string> CardRead;

        public static INayaxTerminal Factory(IConfigurationService configurationService, IDeviceService deviceService)
        {
            return configurationService.GetValue(SettingNames.DEVICES_NAYAXTERMINALENABLED, false) ? new NayaxTerminal() : new MockNayaxTerminal();
        }

        public void InfoSession()
        {
            logger.Info("Info session opened");
        }

        public void CancelSession()
        {
            logger.Info("Info session canceled");
        }

        public string GetSerialNumber()
        {
            return "NAYAX-STANDIN";
        }
    }
}
