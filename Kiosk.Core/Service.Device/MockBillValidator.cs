/*
 * A switched-off bill validator: the acceptance and cash calls do nothing and BillInserted is
 * never raised, so no bills arrive.
 */
using System;

namespace Service.Device
{
    public class MockBillValidator : MockDevice, IBillValidator
    {
        public event EventHandler<BillValidatorEventArgs> BillInserted;

        public void EnableAcceptance()
        {
        }

        public void DisableAcceptance()
        {
        }

        public void CashPayment(string amount)
        {
        }
    }
}
