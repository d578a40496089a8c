/*
 * Activity for a credit reload of stored value. It takes the account's info transaction and a
 * reload amount, then runs Reload. Events report a valid stripe swipe, card read errors and the
 * reload's success or failure.
 */
using System;
using Service.CreditHandler;
using Service.Device;

namespace Service.Session
{
    public interface IStoredValueCreditReloadActivity : ISessionActivity
    {
        event EventHandler ValidMsrSwipe;
        event EventHandler<CardReadErrorTypes> CardReadError;
        event EventHandler<TransactionData> CreditReloadSuccess;
        event EventHandler<TransactionData> CreditReloadFailure;

        TransactionData Transaction { get; }

        void SetInfoTransaction(TransactionData infoTransaction);
        void SetReloadAmount(decimal amount);
        void Reload();
        void SetOffline();
        void SetTransactionTimedOut();
    }
}
