using System;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.Device
{
    // Stands in for the kiosk's barcode scanner. Barcodes come only through ScanBarcode (the manual entry panel, or the
    // kiosk itself).
    public class BarcodeScanner : StandInDevice, IBarcodeScanner
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public event EventHandler<string> BarcodeScanned;

        public static IBarcodeScanner Factory(IConfigurationService configurationService, IDeviceService deviceService)
        {
            return configurationService.GetValue(SettingNames.DEVICES_BARCODESCANNERENABLED, false) ? new BarcodeScanner() : new MockBarcodeScanner();
        }

        public void ScanBarcode(string barcode)
        {
            logger.Info("Barcode scanned: " + barcode);
            Raise(() => BarcodeScanned?.Invoke(this, barcode));
        }
    }
}
