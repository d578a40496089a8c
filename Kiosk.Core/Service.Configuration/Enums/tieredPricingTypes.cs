/*
 * Three values; None is zero, so an unset field of this type means None.
 */
namespace Service.Configuration.Enums
{
    public enum tieredPricingTypes
    {
        None,
        Fee,
        Discount
    }
}
