/*
 * A barcode scanner; ScanBarcode injects text that is reported through BarcodeScanned.
 */
using System;

namespace Service.Device
{
    public interface IBarcodeScanner : IDevice
    {
        event EventHandler<string> BarcodeScanned;

        void ScanBarcode(string barcode);
    }
}
