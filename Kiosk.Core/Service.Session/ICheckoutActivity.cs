/*
 * Contract for a session activity that checks out a transaction, directly or with given account
 * information, and reports success, failure or a card read error type through events. It can be
 * switched offline or timed out, and its three handler methods match EventHandler delegates for a
 * magnetic stripe reader, a barcode scanner and a fingerprint scanner.
 */
using System;
using Service.CreditHandler;
using Service.Device;

namespace Service.Session
{
    public interface ICheckoutActivity : ISessionActivity
    {
        event EventHandler<TransactionData> CheckoutSuccess;
        event EventHandler<TransactionData> CheckoutFailed;
        event EventHandler<CardReadErrorTypes> CardReadError;

        TransactionData Transaction { get; }

        void Checkout();
        void CheckOutWithLogin(TransactionData accountInfo);
        void SetOffline();
        void SetTransactionTimedOut();
        void MagneticStripeReader_MagstripeScanned(object sender, CardData cardData);
        void BarcodeScanner_BarcodeScanned(object sender, string barcode);
        void FingerPrintScanner_FingerPrintScanned(object sender, FingerprintData fingerprintData);
    }
}
