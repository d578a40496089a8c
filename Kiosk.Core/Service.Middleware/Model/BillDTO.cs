/*
 * One accepted bill in a cash collection: its value, acceptance time and transaction.
 */
using System;

namespace Service.Middleware.Model
{
    public class BillDTO
    {
        public decimal Denomination { get; set; }
        public DateTime AcceptedDate { get; set; }
        public string TransactionId { get; set; }
    }
}
