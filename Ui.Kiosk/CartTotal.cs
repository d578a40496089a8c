/*
 * Pairs a display name with an optional decimal amount; the name starts empty and the amount null.
 */
namespace Ui.Kiosk
{
    public class CartTotal
    {
        public string Name { get; set; }
        public decimal? Amount { get; set; }
        public CartTotal()
        {
            this.Name = string.Empty;
            this.Amount = null;
        }
    }
}
