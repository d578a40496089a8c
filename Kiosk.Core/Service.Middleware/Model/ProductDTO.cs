/*
 * A product as received; during sync a null Name, Barcodes or Category becomes empty, the
 * planogram area overrides Area, and the displayogram position fills an empty HotButton.
 */
using System;

namespace Service.Middleware.Model
{
    public class ProductDTO
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public string Barcodes { get; set; }
        public string Category { get; set; }
        public string Area { get; set; }
        public string HotButton { get; set; }
        public decimal TaxRate { get; set; }
        public decimal Deposit { get; set; }
        public decimal Discount { get; set; }
        public decimal Fee { get; set; }
        public string Description { get; set; }
    }
}
