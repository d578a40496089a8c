/*
 * Keeps the cart's product lines in an observable collection and prices them with promotions from
 * the repository, reloaded at Start and on each middleware product update. Adds are tried on a
 * copy of the lines under cartLock and written back to ShoppingCart only when the quantity and
 * amount limits pass. Removals change the collection directly. Totals and sale items are built
 * from a fresh copy each time: GetPromotionLines spreads each promotion's discount over its lines,
 * and ShoppingCartExtensions turns the lines and those shares into sale items and totals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataModel;
using DataModel.Repositories;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Middleware;

namespace Service.ShoppingCart
{
    public class ShoppingCartService : IShoppingCartService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public event EventHandler ServiceStarted;
        public event EventHandler<ShoppingCartItem> ConfirmRemoval;
        public event EventHandler ShoppingCartCancelled;
        public event EventHandler<string> ShoppingCartMaxAmountExceeded;
        public event EventHandler<string> ShoppingCartMaxQuantityExceeded;

        private readonly IConfigurationService configurationService;
        private readonly IMiddlewareService middlewareService;
        private readonly ICreditHandlerService creditHandlerService;
        private readonly IEquipmentRepository repository;
        private readonly object cartLock = new object();
        /// <summary>
        /// Replaced as a whole by LoadPromotions and never changed in place, so a pricing pass that
        /// already holds the list keeps using one consistent list.
        /// </summary>
        private List<Promotion> promotions = new List<Promotion>();

        // Product lines only; every change replaces, adds or removes a line so that CollectionChanged is raised.
        public ObservableCollection<ShoppingCartItem> ShoppingCart { get; } = new ObservableCollection<ShoppingCartItem>();

        // Fresh items on every access: the cart screen negates Product.Price of a promotion line in place.
        public IEnumerable<ShoppingCartItem> ShoppingCartPromotions
        {
            // The discount shares dictionary is discarded; only the promotion lines are returned.
            get { return GetPromotionLines(GetShoppingCart(), new Dictionary<string, decimal>()); }
        }

        public ShoppingCartService(IConfigurationService configurationService, IMiddlewareService middlewareService, ICreditHandlerService creditHandlerService, IEquipmentRepository repository)
        {
            this.configurationService = configurationService;
            this.middlewareService = middlewareService;
            this.creditHandlerService = creditHandlerService;
            this.repository = repository;
        }

        public void Start()
        {
            LoadPromotions();
            // Unsubscribing first keeps a repeated Start from attaching the handler twice.
            middlewareService.ProductUpdate -= MiddlewareService_ProductUpdate;
            middlewareService.ProductUpdate += MiddlewareService_ProductUpdate;
            ServiceStarted?.Invoke(this, EventArgs.Empty);
        }

        private void MiddlewareService_ProductUpdate(object sender, EventArgs e)
        {
            LoadPromotions();
        }

        private void LoadPromotions()
        {
            // Runs on the thread that raises ProductUpdate and without cartLock; a pass pricing
            // the cart meanwhile uses the old or the new list, never a mix.
            promotions = repository.GetPromotions();
            logger.Info($"ShoppingCartService loaded {promotions.Count} promotions");
        }

        public List<ShoppingCartItem> GetShoppingCart()
        {
            // A snapshot, so callers can iterate or change it without touching the observable
            // collection.
            return new List<ShoppingCartItem>(ShoppingCart);
        }

        public ShoppingCartTotal GetShoppingCartTotal()
        {
            // Prices a snapshot; lines changed during pricing are not reflected.
            return ShoppingCartExtensions.GetShoppingCartTotal(ToSaleItems(GetShoppingCart()), configurationService);
        }

        public List<SaleItem> ToSaleItems()
        {
            return ToSaleItems(GetShoppingCart());
        }

        private List<SaleItem> ToSaleItems(List<ShoppingCartItem> lines)
        {
            Dictionary<string, decimal> promotionDiscounts = new Dictionary<string, decimal>();
            // Called for the shares it writes into promotionDiscounts, keyed by product code; the
            // promotion lines it returns are not used here.
            GetPromotionLines(lines, promotionDiscounts);
            return ShoppingCartExtensions.ToSaleItems(lines, promotionDiscounts);
        }

        public bool CanCheckout()
        {
            // Counts lines, not money, so a cart whose lines total zero can still check out.
            return ShoppingCart.Count > 0;
        }

        // quantity: the units to add; the callers pass 0 (or nothing) for one unit.
        public void AddItem(Product product, string scannedBarcode = null, int quantity = 0)
        {
            // Zero or negative quantities count as one unit.
            int units = quantity > 0 ? quantity : 1;
            bool tooMany = false;
            bool tooMuch = false;
            lock (cartLock)
            {
                List<ShoppingCartItem> lines = GetShoppingCart();
                // Lines match by product code, so a product with the same code merges into the
                // existing line and that line's Product is kept.
                int index = lines.FindIndex(i => i.Product.Code == product.Code);
                // A replacement item is built instead of changing the existing one, so
                // ShoppingCart stays untouched until the limits pass and the write below raises a
                // replace; the line's first barcode is kept.
                ShoppingCartItem item = index < 0
                    ? new ShoppingCartItem { Product = product, Quantity = units, ScannedBarcode = scannedBarcode }
                    : new ShoppingCartItem { Product = lines[index].Product, Quantity = lines[index].Quantity + units, ScannedBarcode = lines[index].ScannedBarcode ?? scannedBarcode };
                if (index < 0)
                {
                    lines.Add(item);
                }
                else
                {
                    lines[index] = item;
                }

                // A limit of 0, the default, or less turns that check off. Both are checked
                // against the cart after the add; e.g. maximum quantity 10 with 9 units in the
                // cart refuses adding 2.
                int maxQuantity = configurationService.GetValue(SettingNames.SHOPPINGCART_MAXQUANTITY, 0);
                decimal maxAmount = configurationService.GetValue(SettingNames.SHOPPINGCART_MAXAMOUNT, 0M);
                if (maxQuantity > 0 && lines.Sum(i => i.Quantity) > maxQuantity)
                {
                    tooMany = true;
                }
                else if (maxAmount > 0 && ShoppingCartExtensions.GetShoppingCartTotal(ToSaleItems(lines), configurationService).Total > maxAmount)
                {
                    tooMuch = true;
                }
                else if (index < 0)
                {
                    // The collection changes only here; a refused add leaves it as it was.
                    ShoppingCart.Add(item);
                }
                else
                {
                    ShoppingCart[index] = item;
                }
            }

            // Events are raised after the lock is released, so handlers run without cartLock held.
            if (tooMany)
            {
                logger.Info($"ShoppingCartService AddItem - {product.Name} refused, maximum quantity exceeded");
                ShoppingCartMaxQuantityExceeded?.Invoke(this, product.Name);
            }
            else if (tooMuch)
            {
                logger.Info($"ShoppingCartService AddItem - {product.Name} refused, maximum amount exceeded");
                ShoppingCartMaxAmountExceeded?.Invoke(this, product.Name);
            }
        }

        // One unit; the last unit is removed only without confirmation, otherwise ConfirmRemoval asks for it.
        public void RemoveItem(Product product, bool confirmLastUnit)
        {
            ShoppingCartItem toConfirm = null;
            lock (cartLock)
            {
                int index = IndexOf(product);
                // An unknown product code does nothing and raises nothing.
                if (index < 0)
                {
                    return;
                }
                ShoppingCartItem item = ShoppingCart[index];
                if (item.Quantity > 1)
                {
                    // The line is replaced with one unit fewer, keeping its Product and barcode,
                    // so observers get a replace.
                    ShoppingCart[index] = new ShoppingCartItem { Product = item.Product, Quantity = item.Quantity - 1, ScannedBarcode = item.ScannedBarcode };
                }
                else if (confirmLastUnit)
                {
                    // The last unit stays in the cart here; the line is passed to ConfirmRemoval
                    // once the lock is released.
                    toConfirm = item;
                }
                else
                {
                    ShoppingCart.RemoveAt(index);
                }
            }

            if (toConfirm != null)
            {
                ConfirmRemoval?.Invoke(this, toConfirm);
            }
        }

        public void RemoveAllItem(Product product)
        {
            lock (cartLock)
            {
                // Removes the whole line whatever its quantity, with no confirmation or event;
                // unknown codes are ignored.
                int index = IndexOf(product);
                if (index >= 0)
                {
                    ShoppingCart.RemoveAt(index);
                }
            }
        }

        // Does not raise ShoppingCartCancelled: its handler empties the cart again through here.
        public void EmptyCart()
        {
            lock (cartLock)
            {
                // Clear raises a single reset notification rather than one per line.
                ShoppingCart.Clear();
            }
        }

        private int IndexOf(Product product)
        {
            // Linear search by code over the live collection; both callers hold cartLock.
            for (int i = 0; i < ShoppingCart.Count; i++)
            {
                if (ShoppingCart[i].Product.Code == product.Code)
                {
                    return i;
                }
            }
            return -1;
        }

        // The promotions that apply to the lines: every Quantity units of the promotion's products earn one application,
        // counted per product, or over all the products of the family for ItemFamily. Each application takes Amount off
        // (Percent of the units' price for a Percent promotion). promotionDiscounts receives each line's share, by product code.
        private List<ShoppingCartItem> GetPromotionLines(List<ShoppingCartItem> lines, Dictionary<string, decimal> promotionDiscounts)
        {
            List<ShoppingCartItem> promotionLines = new List<ShoppingCartItem>();
            // Read once so every promotion is judged against the same moment.
            DateTime now = DateTime.Now;
            foreach (Promotion promotion in promotions)
            {
                // The start is compared to the exact time but the end only by date, so a promotion
                // holds through the whole of its end day.
                if ((promotion.StartDate.HasValue && now < promotion.StartDate.Value) || (promotion.EndDate.HasValue && now.Date > promotion.EndDate.Value.Date))
                {
                    continue;
                }

                // A line matches when any of the promotion's product codes equals its code;
                // matches keep cart order.
                List<ShoppingCartItem> matching = lines.Where(l => promotion.PromotionProducts.Any(p => p.ProductCode == l.Product.Code)).ToList();
                // For ItemFamily all matching lines form one group, possibly empty; otherwise each
                // matching line is its own group.
                List<List<ShoppingCartItem>> groups = promotion.PromotionTypeId == PromotionTypes.ItemFamily
                    ? new List<List<ShoppingCartItem>> { matching }
                    : matching.Select(l => new List<ShoppingCartItem> { l }).ToList();
                // A Quantity of 0 or less counts as 1, which also keeps the division below from
                // dividing by zero.
                int size = Math.Max(promotion.Quantity, 1);

                foreach (List<ShoppingCartItem> group in groups)
                {
                    int units = group.Sum(l => l.Quantity);
                    // Integer division drops leftover units; e.g. Quantity 3 and 7 units give 2
                    // applications.
                    int applications = units / size;
                    // Also skips an empty ItemFamily group before group[0] is read.
                    if (applications == 0)
                    {
                        continue;
                    }

                    // The group's first line supplies the price and identity; for ItemFamily the
                    // promotion line carries that first product's code, and a Percent discount
                    // uses its price for the whole family.
                    Product trigger = group[0].Product;
                    // A Percent discount per application is price times Quantity times Percent
                    // over 100, rounded to cents; e.g. price 2.50, Quantity 3 and 10 percent give
                    // 0.75.
                    decimal discount = promotion.PromotionTypeId == PromotionTypes.Percent
                        ? ShoppingCartExtensions.Round(trigger.Price * size * promotion.Percent / 100M)
                        : promotion.Amount;
                    // Price is the discount per application and Quantity the number of
                    // applications, so their product is the promotion's whole discount.
                    promotionLines.Add(new ShoppingCartItem
                    {
                        Product = new Product { Id = trigger.Id, Code = trigger.Code, Name = promotion.Name, Price = discount },
                        Quantity = applications,
                        Promotion = promotion
                    });

                    foreach (ShoppingCartItem line in group)
                    {
                        decimal share;
                        promotionDiscounts.TryGetValue(line.Product.Code, out share);
                        // The whole discount is split across the group by units and added to what
                        // earlier promotions gave the line, unrounded; e.g. 1.00 earned by 3 units
                        // of A and 1 of B gives A 0.75 and B 0.25.
                        promotionDiscounts[line.Product.Code] = share + discount * applications * line.Quantity / units;
                    }
                }
            }
            return promotionLines;
        }
    }
}
