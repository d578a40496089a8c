/*
 * Event data of BillInserted, carrying the denomination of the inserted bill.
 */
using System;

namespace Service.Device
{
    public class BillValidatorEventArgs : EventArgs
    {
        public int Denomination { get; set; }
    }
}
