namespace Service.ShoppingCart
{
    /// <summary>
    /// Card and cash totals for the cart. CashTotal subtracts TieredDiscount from Total: Total
    /// 10.00 with TieredDiscount 0.50 gives 9.50.
    /// </summary>
    public class ShoppingCartTotal
    {
        public decimal SubTotal { get; set; }
        public decimal TotalDiscounts { get; set; }
        public decimal TotalFees { get; set; }
        public decimal TotalTaxes { get; set; }
        public decimal TotalDeposits { get; set; }
        public decimal Total { get; set; }
        public decimal TieredDiscount { get; set; }

        // What a cash payer pays: the card price less the tiered discount.
        public decimal CashTotal => Total - TieredDiscount;
    }
}
