/*
 * Session activity for shopping that takes scanned barcodes, adds products with an optional
 * scanned barcode, and raises card read error types.
 */
using System;
using DataModel;
using Service.Device;

namespace Service.Session
{
    public interface IShoppingActivity : ISessionActivity
    {
        event EventHandler<CardReadErrorTypes> CardReadError;

        void BarcodeScanner_BarcodeScanned(object sender, string barcode);
        void AddItem(Product product, string scannedBarcode = null);
    }
}
