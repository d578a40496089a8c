/*
 * Contract for a session activity that takes payment against a transaction. It starts with a given
 * transaction, turns acceptance on and off, reports available credit, and raises events carrying
 * the transaction for each inserted bill and for checkout success or failure.
 */
using System;
using Service.CreditHandler;

namespace Service.Session
{
    public interface ICashCheckoutActivity : ISessionActivity
    {
        event EventHandler<TransactionData> BillInserted;
        event EventHandler<TransactionData> CheckoutSuccess;
        event EventHandler<TransactionData> CheckoutFailed;

        TransactionData Transaction { get; }

        void BeginTransaction(TransactionData transaction);
        void EnableAcceptance();
        void DisableAcceptance();
        decimal GetAvailableCredit();
        void Checkout();
        void SetTransactionTimedOut();
    }
}
