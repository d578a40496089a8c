namespace Service.Device
{
    /// <summary>
    /// Sent with FingerprintScanned for each scan; FingerprintService compares Fmd as Base64 text.
    /// </summary>
    public class FingerprintData
    {
        // The fingerprint template (feature set) of one scan.
        public byte[] Fmd { get; set; }
    }
}
