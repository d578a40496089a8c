namespace Service.Device
{
    // A card reader that also takes chip and contactless (NFC) payments for a given amount.
    public interface IEmvReader
    {
        /// <summary>
        /// Not an IDevice, so GetDevice&lt;IEmvReader&gt; finds only a device that also implements
        /// IDevice.
        /// </summary>
        bool IsNFCEnabled();
        void StartEmv(decimal amount);
        void StopEmv();
    }
}
