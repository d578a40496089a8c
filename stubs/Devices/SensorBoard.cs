using System;
using System.Collections.Generic;
using System.Globalization;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.Device
{
    // Stands in for the kiosk's sensor board (door and temperature sensors). Its temperatures (°F) are read from the
    // setting DEVICES_SENSORBOARDTEMPERATURES at each call, one value per sensor from #1, comma separated; an empty
    // value is a sensor that gives none. There is no door here: DoorOpened and DoorClosed are never raised.
    public class SensorBoard : StandInDevice, ISensorBoard
    {
        private readonly IConfigurationService configurationService;

        public event EventHandler DoorOpened;
        public event EventHandler DoorClosed;

        public SensorBoard(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
        }

        public static ISensorBoard Factory(IConfigurationService configurationService, IDeviceService deviceService)
        {
            return configurationService.GetValue(SettingNames.DEVICES_SENSORBOARDENABLED, false) ? new SensorBoard(configurationService) : new MockSensorBoard();
        }

        public Dictionary<int, decimal?> GetTemperatures(Dictionary<int, decimal?> temperatures)
        {
            var setting = configurationService.GetValue(SettingNames.DEVICES_SENSORBOARDTEMPERATURES);
            if (string.IsNullOrEmpty(setting))
            {
                return temperatures;
            }

            var values = setting.Split(',');
            for (int i = 0; i < values.Length; i++)
            {
                temperatures[i + 1] = decimal.TryParse(values[i].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : null;
            }

            return temperatures;
        }
    }
}
