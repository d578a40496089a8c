/*
 * Activity for a cash reload of stored value. It takes an info transaction, starts and ends the
 * reload and totals it. It raises events for inserted bills and for the reload's success or
 * failure.
 */
using System;
using Service.CreditHandler;

namespace Service.Session
{
    public interface IStoredValueCashReloadActivity : ISessionActivity
    {
        event EventHandler<TransactionData> BillInserted;
        event EventHandler<TransactionData> CashReloadSuccess;
        event EventHandler<TransactionData> CashReloadFailure;

        void SetInfoTransaction(TransactionData infoTransaction);
        void Reload();
        void EndReload();
        decimal GetTotalReloadAmount();
        void SetOffline();
    }
}
