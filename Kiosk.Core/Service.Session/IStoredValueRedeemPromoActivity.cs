/*
 * Activity that redeems a promo code for the info transaction's account, raising events for
 * scanned barcodes and for the redemption result.
 */
using System;
using Service.CreditHandler;

namespace Service.Session
{
    public interface IStoredValueRedeemPromoActivity : ISessionActivity
    {
        event EventHandler<string> BarcodeScanned;
        event EventHandler<TransactionData> RedeemPromoSuccess;
        event EventHandler<TransactionData> RedeemPromoFailure;

        void SetInfoTransaction(TransactionData infoTransaction);
        void Redeem(string promoCode);
    }
}
