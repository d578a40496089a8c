using System;
using System.Security.Cryptography;
using System.Text;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.Device
{
    // Stands in for the kiosk's fingerprint scanner. A finger is presented through ScanFingerprint, named by any text;
    // its template (FingerprintData.Fmd) is the SHA-256 hash of that text in UTF-8, so the same text always gives the
    // same template and matches again.
    public class FingerprintScanner : StandInDevice, IFingerprintScanner
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public event EventHandler<FingerprintData> FingerprintScanned;

        public static IFingerprintScanner Factory(IConfigurationService configurationService, IDeviceService deviceService)
        {
            return configurationService.GetValue(SettingNames.DEVICES_FINGERPRINTSCANNERENABLED, false) ? new FingerprintScanner() : new MockFingerprintScanner();
        }

        public void ScanFingerprint(string finger)
        {
            logger.Info("Fingerprint scanned");
            var data = new FingerprintData { Fmd = SHA256.HashData(Encoding.UTF8.GetBytes(finger ?? string.Empty)) };
            Raise(() => FingerprintScanned?.Invoke(this, data));
        }
    }
}
