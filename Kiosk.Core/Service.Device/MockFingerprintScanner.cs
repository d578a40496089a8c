/*
 * A switched-off fingerprint scanner; FingerprintScanned is never raised.
 */
using System;

namespace Service.Device
{
    public class MockFingerprintScanner : MockDevice, IFingerprintScanner
    {
        public event EventHandler<FingerprintData> FingerprintScanned;
    }
}
