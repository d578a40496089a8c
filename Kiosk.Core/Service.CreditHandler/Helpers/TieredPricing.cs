using System;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.CreditHandler.Helpers
{
    // Tiered (dual) pricing: the card price is the higher tier; a stored-value or cash payer pays the lower one.
    // Fee: a card payer pays a surcharge on top of the price. Discount: a stored-value or cash payer gets a discount off the price.
    // Either way the difference between the tiers is CREDITHANDLER_TIEREDPRICINGPERCENT percent of the amount.
    public static class TieredPricing
    {
        // The difference between the tiers for an amount before tiered pricing (0 when tiered pricing is off).
        public static decimal GetTieredDiscount(decimal amount, IConfigurationService configurationService)
        {
            var type = configurationService.GetValue(SettingNames.CREDITHANDLER_TIEREDPRICINGTYPE, tieredPricingTypes.None);
            var percent = configurationService.GetValue(SettingNames.CREDITHANDLER_TIEREDPRICINGPERCENT, 0.00M);
            // An unset type, or an amount or percent of zero or below, gives no tier.
            if (type == tieredPricingTypes.None || amount <= 0 || percent <= 0)
            {
                return 0.00M;
            }

            // Rounded half away from zero to the cent: 3% of 10.50 is 0.315, giving 0.32.
            return Math.Round(amount * percent / 100M, 2, MidpointRounding.AwayFromZero);
        }
    }
}
