/*
 * A bill validator that raises BillInserted with each bill's denomination; CashPayment takes the
 * amount as text.
 */
using System;

namespace Service.Device
{
    public interface IBillValidator : IDevice
    {
        event EventHandler<BillValidatorEventArgs> BillInserted;

        void EnableAcceptance();
        void DisableAcceptance();
        void CashPayment(string amount);
    }
}
