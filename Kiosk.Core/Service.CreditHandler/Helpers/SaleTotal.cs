using System;
using System.Collections.Generic;
using System.Linq;
using DataModel;

namespace Service.CreditHandler.Helpers
{
    // The totals of a transaction's sale, summed as the shopping cart sums them, plus the tiered fee or discount.
    public class SaleTotal
    {
        public decimal SubTotal { get; set; }
        public decimal TotalFees { get; set; }
        public decimal TotalDiscounts { get; set; }
        public decimal TotalTaxes { get; set; }
        public decimal TotalDeposits { get; set; }
        public decimal Total { get; set; }
        // A fraction (0.0825), the same for every taxed item unless MultipleTaxRates
        public decimal TaxRate { get; set; }
        public bool MultipleTaxRates { get; set; }
    }

    public static class SaleTotalExtensions
    {
        public static SaleTotal GetSaleTotal(this TransactionData transaction)
        {
            // A transaction with no sale starts from all-zero totals before the tiered amounts are
            // added.
            SaleTotal total = (transaction.Sale?.SaleItems ?? new List<SaleItem>()).GetSaleTotal();
            total.TotalFees += transaction.TieredFee;
            total.TotalDiscounts += transaction.TieredDiscount;
            // The tiered fee raises Total and the tiered discount lowers it, matching
            // Sale.GrandTotal from ApplyTieredPricing.
            total.Total += transaction.TieredFee - transaction.TieredDiscount;
            return total;
        }

        // The sums of the items' per-unit amounts, each rounded to the cent: the receipt's and the shopping cart's totals.
        public static SaleTotal GetSaleTotal(this IEnumerable<SaleItem> items)
        {
            // Each sum is rounded once, not per item: three items at 0.333 give 0.999, then 1.00.
            var total = new SaleTotal
            {
                SubTotal = Round(items.Sum(i => i.Price * i.Quantity)),
                TotalFees = Round(items.Sum(i => i.Fee * i.Quantity)),
                TotalDiscounts = Round(items.Sum(i => i.Discount * i.Quantity)),
                TotalTaxes = Round(items.Sum(i => i.Tax * i.Quantity)),
                TotalDeposits = Round(items.Sum(i => i.Deposit * i.Quantity))
            };
            total.Total = total.SubTotal - total.TotalDiscounts + total.TotalFees + total.TotalTaxes + total.TotalDeposits;

            // Each rate is the tax over the discounted price, to four places: 0.66 on 8.00 gives
            // 0.0825. Items discounted to zero or below are left out.
            var rates = items.Where(i => i.Tax != 0 && i.Price - i.Discount > 0)
                .Select(i => Math.Round(i.Tax / (i.Price - i.Discount), 4, MidpointRounding.AwayFromZero))
                .Distinct()
                .ToList();
            // With no taxed item, TaxRate is 0 and MultipleTaxRates is false. With two distinct
            // rates, TaxRate is 0 and MultipleTaxRates is true.
            total.TaxRate = rates.Count == 1 ? rates[0] : 0;
            total.MultipleTaxRates = rates.Count > 1;
            return total;
        }

        private static decimal Round(decimal amount)
        {
            return Math.Round(amount, 2, MidpointRounding.AwayFromZero);
        }
    }
}
