/*
 * One sale to post: its transaction id and date, payment type as an integer, grand total, and line
 * items, which start as an empty list.
 */
using System;
using System.Collections.Generic;

namespace Service.Middleware.Model
{
    public class SaleDTO
    {
        public string TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public int PaymentTypeId { get; set; }
        public decimal GrandTotal { get; set; }
        public List<SaleItemDTO> SaleItems { get; set; } = new List<SaleItemDTO>();
    }
}
