/*
 * A fingerprint scanner that reports each scan's template through FingerprintScanned.
 */
using System;

namespace Service.Device
{
    public interface IFingerprintScanner : IDevice
    {
        event EventHandler<FingerprintData> FingerprintScanned;
    }
}
