/*
 * One line of a posted sale: product code and name, quantity, and the line's price, tax, deposit,
 * discount and fee amounts.
 */
using System;

namespace Service.Middleware.Model
{
    public class SaleItemDTO
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal Tax { get; set; }
        public decimal Deposit { get; set; }
        public decimal Discount { get; set; }
        public decimal Fee { get; set; }
    }
}
