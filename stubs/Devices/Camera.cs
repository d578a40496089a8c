using System;
using System.Drawing;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.Device
{
    // Stands in for the kiosk's camera. There is no camera here, so it gives no frames.
    public class Camera : StandInDevice, ICamera
    {
        public event EventHandler<Bitmap> FrameChanged;

        public static ICamera Factory(IConfigurationService configurationService, IDeviceService deviceService)
        {
            return configurationService.GetValue(SettingNames.CAMERAENABLED, false) ? new Camera() : new MockCamera();
        }
    }
}
