/*
 * A promotion with optional dates, an amount, percent and quantity, and the product codes it
 * covers (empty by default); PromotionTypeId is cast directly to PromotionTypes.
 */
using System;
using System.Collections.Generic;

namespace Service.Middleware.Model
{
    public class PromotionDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int PromotionTypeId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public decimal Amount { get; set; }
        public decimal Percent { get; set; }
        public int Quantity { get; set; }
        public List<string> ProductCodes { get; set; } = new List<string>();
    }
}
