/*
 * Declares the fingerprint operations keyed by account: identify an account from scanned fmd
 * bytes, look one up, enroll from several scans, and remove.
 */
using System.Collections.Generic;
using DataModel;
using Service.Device;

namespace Service.Fingerprint
{
    public interface IFingerprintService
    {
        AccountFingerprint IdentifyFingerprint(byte[] fmd);
        AccountFingerprint GetAccountFingerprint(string accountId);
        AccountFingerprint EnrollFingerprint(string accountId, string tokenData, List<FingerprintData> scans);
        void RemoveFingerprint(string accountId);
    }
}
