/*
 * One account reload to post: its transaction id and date, amount, method as text and account id.
 */
using System;

namespace Service.Middleware.Model
{
    public class ReloadDTO
    {
        public string TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public decimal Amount { get; set; }
        public string TransactionMethod { get; set; }
        public string AccountId { get; set; }
    }
}
