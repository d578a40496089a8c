/*
 * Plain data for the catalogue: products with price, tax rate, deposit, discount and fee amounts,
 * images linked to a product code, and promotions that carry an amount, a percent or a quantity
 * together with the product codes they cover.
 */
using System;
using System.Collections.Generic;

namespace DataModel
{
    public class Product
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; } = "";
        public decimal Price { get; set; }
        /// <summary>
        /// A comma-separated list; CreditHandlerService.IsProductBarcode strips spaces and splits
        /// on commas, so "111, 222" matches exactly the barcodes "111" and "222".
        /// </summary>
        public string Barcodes { get; set; } = "";
        public string HotButton { get; set; }
        public bool TempLock { get; set; }
        public string Area { get; set; }
        public string Category { get; set; }
        public decimal TaxRate { get; set; }
        public decimal Deposit { get; set; }
        public decimal Discount { get; set; }
        public decimal Fee { get; set; }
        public string Description { get; set; }
    }

    public class ProductImage
    {
        public string ProductCode { get; set; }
        public string ImageType { get; set; }
        public string DataFileGuid { get; set; }
    }

    public enum PromotionTypes
    {
        ItemFamily,
        Discount,
        Percent
    }

    public class Promotion
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public PromotionTypes PromotionTypeId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public decimal Amount { get; set; }
        public decimal Percent { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Starts as an empty list, so a promotion without products can be enumerated without a
        /// null check.
        /// </summary>
        public List<PromotionProduct> PromotionProducts { get; set; } = new List<PromotionProduct>();
    }

    public class PromotionProduct
    {
        public string ProductCode { get; set; }
    }
}
