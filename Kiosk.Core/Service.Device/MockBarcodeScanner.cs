using System;
using System.Threading.Tasks;

namespace Service.Device
{
    public class MockBarcodeScanner : MockDevice, IBarcodeScanner
    {
        public event EventHandler<string> BarcodeScanned;

        // The kiosk also injects barcodes itself (an account token after fingerprint registration), so this reports
        // them even with no scanner.
        public void ScanBarcode(string barcode)
        {
            // Raised on a thread-pool thread, so the caller returns at once and handlers do not
            // run on the calling thread.
            Task.Run(() => BarcodeScanned?.Invoke(this, barcode));
        }
    }
}
