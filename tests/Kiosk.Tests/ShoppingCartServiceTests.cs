/*
 * Integration tests for the kiosk shopping cart, run against a real SQLite equipment database in a
 * throwaway temp folder. The constructor seeds three products: A carries every pricing component,
 * B only a tax rate, and C only a price. Each test saves its settings or promotions into that
 * database and then builds a cart with NewCart. It then checks cart events, line contents and
 * totals, and for sales checks that the sale derived from the cart totals the same.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using DataModel;
using DataModel.Repositories;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.CreditHandler.Helpers;
using Service.Device;
using Service.Middleware;
using Service.ShoppingCart;
using Service.TemperatureMonitor;
using Xunit;

namespace Kiosk.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own folder, database,
    /// products and settings, and nothing saved in one test carries into another.
    /// </summary>
    public class ShoppingCartServiceTests : IDisposable
    {
        private readonly string folder;
        private readonly EquipmentRepositorySqlite repository;
        private readonly ConfigurationService configuration;

        public ShoppingCartServiceTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "cart-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            repository = new EquipmentRepositorySqlite($"Data Source={Path.Combine(folder, "EquipmentDB.sqlite")}");
            configuration = new ConfigurationService("TEST", repository);
            repository.UpsertProducts(new List<Product>
            {
                new Product { Id = 1, Code = "A", Name = "Soda", Price = 2.00M, TaxRate = 8.25M, Deposit = 0.10M, Discount = 0.25M, Fee = 0.05M },
                new Product { Id = 2, Code = "B", Name = "Chips", Price = 1.50M, TaxRate = 10M },
                new Product { Id = 3, Code = "C", Name = "Candy", Price = 1.00M }
            });
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep the database file open, so the pools are cleared
            // first; otherwise the recursive delete of the folder can fail on the locked file.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        // Built as IocContainer builds it; none of these services is started, so nothing touches the network.
        private ShoppingCartService NewCart()
        {
            // Every service is given the same configuration and repository as the test, so
            // settings and promotions saved before NewCart is called are the ones the cart works
            // with.
            var deviceService = new DeviceService();
            var creditHandlerService = new CreditHandlerService(deviceService, configuration, repository);
            var temperatureMonitorService = new TemperatureMonitorService(deviceService, configuration, repository);
            var middlewareService = new MiddlewareService(deviceService, temperatureMonitorService, creditHandlerService, configuration, repository, MiddlewareVersion.MODEL16);
            var cart = new ShoppingCartService(configuration, middlewareService, creditHandlerService, repository);
            cart.Start();
            return cart;
        }

        [Fact]
        public void AddingAndRemovingChangesTheLinesAndAsksBeforeTheLastUnit()
        {
            var cart = NewCart();
            int changes = 0;
            var confirmations = new List<ShoppingCartItem>();
            bool cancelled = false;
            cart.ShoppingCart.CollectionChanged += (s, e) => changes++;
            cart.ConfirmRemoval += (s, item) => confirmations.Add(item);
            cart.ShoppingCartCancelled += (s, e) => cancelled = true;

            // The two adds of A stay on one line with quantity 2 and keep the barcode from the
            // first add, as the assertion below shows; each add still raises one collection
            // change.
            cart.AddItem(repository.GetProduct("A"), "0001");
            cart.AddItem(repository.GetProduct("A"), null, 0);
            cart.AddItem(repository.GetProduct("B"));

            Assert.Equal(3, changes);
            Assert.True(cart.CanCheckout());
            Assert.Equal(new[] { "A:2:0001", "B:1:" }, cart.GetShoppingCart().Select(i => $"{i.Product.Code}:{i.Quantity}:{i.ScannedBarcode}"));

            // With A at quantity 2, the first removal lowers it to 1 and raises a change (4 in
            // all). The second removal, at the last unit with confirmation requested, raises
            // ConfirmRemoval instead and leaves the line and the change count alone.
            cart.RemoveItem(repository.GetProduct("A"), true);
            cart.RemoveItem(repository.GetProduct("A"), true);
            Assert.Equal(4, changes);
            Assert.Equal("A", Assert.Single(confirmations).Product.Code);
            Assert.Equal(1, cart.GetShoppingCart().Single(i => i.Product.Code == "A").Quantity);

            // Passing false removes the last unit of A without asking, so only B's line is left.
            cart.RemoveItem(repository.GetProduct("A"), false);
            Assert.Equal(new[] { "B" }, cart.GetShoppingCart().Select(i => i.Product.Code));

            cart.EmptyCart();
            Assert.False(cart.CanCheckout());
            Assert.Empty(cart.ShoppingCart);
            // Emptying the cart does not count as a cancellation.
            Assert.False(cancelled);
        }

        [Fact]
        public void TotalsCountTaxDepositFeeDiscountAndTheApplyingPromotionsAndTheSaleItemsTotalTheSame()
        {
            // The expired promotion on A must not appear. The B discount needs two chips, and the
            // family promotion counts A and C together toward its three items.
            repository.ReplacePromotions(new List<Promotion>
            {
                new Promotion { Id = 1, Name = "2 chips save 0.50", PromotionTypeId = PromotionTypes.Discount, Amount = 0.50M, Quantity = 2,
                    PromotionProducts = new List<PromotionProduct> { new PromotionProduct { ProductCode = "B" } } },
                new Promotion { Id = 2, Name = "expired", PromotionTypeId = PromotionTypes.Discount, Amount = 1M, Quantity = 1, EndDate = DateTime.Now.AddDays(-2),
                    PromotionProducts = new List<PromotionProduct> { new PromotionProduct { ProductCode = "A" } } },
                new Promotion { Id = 3, Name = "any 3 save 1.00", PromotionTypeId = PromotionTypes.ItemFamily, Amount = 1M, Quantity = 3,
                    PromotionProducts = new List<PromotionProduct> { new PromotionProduct { ProductCode = "A" }, new PromotionProduct { ProductCode = "C" } } }
            });
            var cart = NewCart();
            foreach (string code in new[] { "A", "A", "A", "B", "B", "C" })
            {
                cart.AddItem(repository.GetProduct(code));
            }

            // Each applied promotion is listed as a line whose product name and price are the
            // promotion's name and amount; the expected order is B's promotion before A's.
            Assert.Equal(new[] { "B 2 chips save 0.50 0.50 x1", "A any 3 save 1.00 1.00 x1" },
                cart.ShoppingCartPromotions.Select(p => $"{p.Product.Code} {p.Product.Name} {p.Product.Price:0.00} x{p.Quantity}"));

            ShoppingCartTotal total = cart.GetShoppingCartTotal();
            Assert.Equal(10.00M, total.SubTotal);                  // 3 x 2.00 + 2 x 1.50 + 1.00
            Assert.Equal(2.25M, total.TotalDiscounts);             // 3 x 0.25 + 0.50 + 1.00
            Assert.Equal(0.15M, total.TotalFees);
            Assert.Equal(0.62M, total.TotalTaxes);                 // 8.25% of (6.00 - 0.75 - 0.75 of the family promotion) + 10% of (3.00 - 0.50)
            Assert.Equal(0.30M, total.TotalDeposits);
            // The total is the subtotal less discounts plus fees, taxes and deposits: 10.00 - 2.25
            // + 0.15 + 0.62 + 0.30 = 8.82.
            Assert.Equal(8.82M, total.Total);
            Assert.Equal(0M, total.TieredDiscount);

            // The cart's sale items, turned into a sale, must reproduce every cart total, so the
            // amount shown and the amount charged agree.
            var sale = new TransactionData { Sale = new Sale { SaleItems = cart.ToSaleItems(), PaymentTypeId = PaymentTypes.CreditCard } };
            var saleTotal = sale.GetSaleTotal();
            Assert.Equal((total.SubTotal, total.TotalDiscounts, total.TotalFees, total.TotalTaxes, total.TotalDeposits, total.Total),
                (saleTotal.SubTotal, saleTotal.TotalDiscounts, saleTotal.TotalFees, saleTotal.TotalTaxes, saleTotal.TotalDeposits, saleTotal.Total));
        }

        [Fact]
        public void TheTieredDiscountIsWhatTheSaleSavesWithoutACard()
        {
            // A "Fee" tiered pricing type at 3.5% adds the percentage to the card price, and the
            // test reads it back as a discount for paying another way.
            configuration.SaveToDB(SettingNames.CREDITHANDLER_TIEREDPRICINGTYPE, "Fee");
            configuration.SaveToDB(SettingNames.CREDITHANDLER_TIEREDPRICINGPERCENT, "3.5");
            var cart = NewCart();
            cart.AddItem(repository.GetProduct("A"));

            ShoppingCartTotal total = cart.GetShoppingCartTotal();
            Assert.Equal(0.07M, total.TieredDiscount);             // 3.5% of 2.04 (2.00 - 0.25 + 0.05 + 0.14 tax + 0.10)
            // The fees are A's own 0.05 plus the rounded tiered amount 0.07 (3.5% of 2.04 is
            // 0.0714), and the total is 2.04 + 0.07 = 2.11.
            Assert.Equal(0.12M, total.TotalFees);
            Assert.Equal(2.11M, total.Total);

            var card = new TransactionData { Sale = new Sale { SaleItems = cart.ToSaleItems(), PaymentTypeId = PaymentTypes.CreditCard } };
            var cash = new TransactionData { Sale = new Sale { SaleItems = cart.ToSaleItems(), PaymentTypeId = PaymentTypes.Cash } };
            card.ApplyTieredPricing(configuration);
            cash.ApplyTieredPricing(configuration);
            // A card sale keeps the cart total, while a cash sale drops the tiered amount: 2.11 -
            // 0.07 = 2.04.
            Assert.Equal(total.Total, card.Sale.GrandTotal);
            Assert.Equal(total.Total - total.TieredDiscount, cash.Sale.GrandTotal);
        }

        [Fact]
        public void AnItemPastTheMaximumAmountIsRefused()
        {
            // The maximum is set before the cart is built, and the check includes tax: one B costs
            // 1.50 plus 10%, which is 1.65.
            configuration.SaveToDB(SettingNames.SHOPPINGCART_MAXAMOUNT, "3.00");
            var cart = NewCart();
            var refused = new List<string>();
            cart.ShoppingCartMaxAmountExceeded += (s, e) => refused.Add(e);

            cart.AddItem(repository.GetProduct("B"));
            cart.AddItem(repository.GetProduct("B"));    // 3.30 with its tax

            // The second add is refused once through ShoppingCartMaxAmountExceeded, and the line
            // stays at quantity 1 rather than growing.
            Assert.Single(refused);
            Assert.Equal(1, cart.GetShoppingCart().Single().Quantity);
        }
    }
}
