/*
 * Contract of the cart service. It keeps product lines in an observable collection and derives
 * promotion lines, totals and sale items from them. It adds or removes products by unit or by
 * line. Events ask to confirm a last-unit removal and report a cancelled cart or an add refused
 * for maximum quantity or amount.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DataModel;

namespace Service.ShoppingCart
{
    public interface IShoppingCartService
    {
        event EventHandler<ShoppingCartItem> ConfirmRemoval;
        event EventHandler ShoppingCartCancelled;
        event EventHandler<string> ShoppingCartMaxAmountExceeded;
        event EventHandler<string> ShoppingCartMaxQuantityExceeded;

        ObservableCollection<ShoppingCartItem> ShoppingCart { get; }
        IEnumerable<ShoppingCartItem> ShoppingCartPromotions { get; }

        void Start();
        List<ShoppingCartItem> GetShoppingCart();
        ShoppingCartTotal GetShoppingCartTotal();
        List<SaleItem> ToSaleItems();
        bool CanCheckout();
        void AddItem(Product product, string scannedBarcode = null, int quantity = 0);
        void RemoveItem(Product product, bool confirmLastUnit);
        void RemoveAllItem(Product product);
        void EmptyCart();
    }
}
