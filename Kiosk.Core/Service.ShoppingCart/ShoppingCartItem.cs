using DataModel;

namespace Service.ShoppingCart
{
    // A product line of the cart, or (Promotion set) a promotion line: Product.Price is then the discount per application.
    public class ShoppingCartItem
    {
        public Product Product { get; set; }
        /// <summary>
        /// On a promotion line, this is the number of applications.
        /// </summary>
        public int Quantity { get; set; }
        public string ScannedBarcode { get; set; }
        public Promotion Promotion { get; set; }
    }
}
