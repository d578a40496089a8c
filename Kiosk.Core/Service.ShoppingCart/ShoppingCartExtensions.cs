using System;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler.Helpers;

namespace Service.ShoppingCart
{
    // The cart's pricing: the sale items carry the per-unit amounts (unrounded) and the totals are their sums rounded as the receipt
    // rounds them (one GetSaleTotal for both), so a sale made of them totals what the cart totals.
    public static class ShoppingCartExtensions
    {
        public static List<SaleItem> ToSaleItems(this IEnumerable<ShoppingCartItem> items)
        {
            // Without promotions, each line carries only the product's own discount.
            return ToSaleItems(items, new Dictionary<string, decimal>());
        }

        // promotionDiscounts: the promotion discount of a whole line, by product code
        internal static List<SaleItem> ToSaleItems(IEnumerable<ShoppingCartItem> items, Dictionary<string, decimal> promotionDiscounts)
        {
            List<SaleItem> saleItems = new List<SaleItem>();
            foreach (ShoppingCartItem item in items)
            {
                Product product = item.Product;
                decimal promotionDiscount;
                // TryGetValue throws on a null key, so a missing code is looked up as "".
                promotionDiscounts.TryGetValue(product.Code ?? "", out promotionDiscount);

                // Per-unit discount, unrounded. Example: a 1.00 promotion discount on a 3-unit
                // line adds 0.3333… per unit. Quantity must not be 0, because decimal division by
                // zero throws.
                decimal discount = product.Discount + promotionDiscount / item.Quantity;

                // Tax is per unit, on the price after discount; deposit and fee are not taxed
                // here. Example: price 2.00, discount 0.50 and TaxRate 8 give 0.12.
                saleItems.Add(new SaleItem
                {
                    ProductCode = product.Code,
                    ProductName = product.Name,
                    Quantity = item.Quantity,
                    Price = product.Price,
                    Tax = (product.Price - discount) * product.TaxRate / 100M,
                    Deposit = product.Deposit,
                    Discount = discount,
                    Fee = product.Fee
                });
            }
            return saleItems;
        }

        internal static ShoppingCartTotal GetShoppingCartTotal(List<SaleItem> saleItems, IConfigurationService configurationService)
        {
            SaleTotal sums = saleItems.GetSaleTotal();
            ShoppingCartTotal total = new ShoppingCartTotal
            {
                SubTotal = sums.SubTotal,
                TotalDiscounts = sums.TotalDiscounts,
                TotalFees = sums.TotalFees,
                TotalTaxes = sums.TotalTaxes,
                TotalDeposits = sums.TotalDeposits,
                Total = sums.Total
            };

            // Total is the card price; TieredDiscount is what a stored-value or cash payer saves (the rule ApplyTieredPricing applies to the sale)
            total.TieredDiscount = TieredPricing.GetTieredDiscount(total.Total, configurationService);
            // With the Fee type, the tier amount is charged on top and added to TotalFees and
            // Total together. Otherwise Total stays as summed.
            if (configurationService.GetValue(SettingNames.CREDITHANDLER_TIEREDPRICINGTYPE, tieredPricingTypes.None) == tieredPricingTypes.Fee)
            {
                total.TotalFees += total.TieredDiscount;
                total.Total += total.TieredDiscount;
            }
            return total;
        }

        internal static decimal Round(decimal amount)
        {
            // Midpoints round away from zero: 0.125 gives 0.13, where the default banker's
            // rounding gives 0.12.
            return Math.Round(amount, 2, MidpointRounding.AwayFromZero);
        }
    }
}
