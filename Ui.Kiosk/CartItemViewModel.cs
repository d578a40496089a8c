using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using Service.ShoppingCart;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    /// <summary>
    ///  This viewmodel represents an item held in the ShoppingCart; when Selected it displays
    ///  the Product information.
    /// </summary>
    public class CartItemViewModel : ObservableObject
    {

        //Commands

        /// <summary>
        /// The Command to invoked when the Product is selected.
        /// </summary>
        public ICommand SelectProductCommand { get; private set; }

        Product _product;
        int _quantity;
        string _scannedBarcode;
        Promotion promotion;
        Visibility _defaultVisibility;
        Visibility _promotionVisibility;
        /// <summary>
        /// Product that is held in the shopping cart item
        /// </summary>
        public Product Product
        {
            get
            {
                return _product;
            }
            set
            {
                _product = value;
                OnPropertyChanged("Product");
            }
        }

        /// <summary>
        /// The Quantity
        /// </summary>
        public int Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                _quantity = value;
                OnPropertyChanged("Quantity");
            }
        }

        /// <summary>
        /// If The product was scanned by barcode the barcode that was scanned
        /// </summary>
        public string ScannedBarcode
        {
            get
            {
                return _scannedBarcode;
            }
            set
            {
                _scannedBarcode = value;
                OnPropertyChanged("ScannedBarcode");
            }
        }

        /// <summary>
        /// The promotion applied (null if none)
        /// </summary>
        public Promotion Promotion
        {
            get
            {
                return promotion;
            }
            set
            {
                promotion = value;
                OnPropertyChanged("Promotion");
            }
        }
        public Visibility DefaultVisibility
        {
            get
            {
                return _defaultVisibility;
            }
            set
            {
                // SetProperty raises PropertyChanged only when the value differs. The Product,
                // Quantity, ScannedBarcode and Promotion setters raise it on every assignment.
                SetProperty(ref _defaultVisibility, value);
            }
        }
        public Visibility PromotionVisibility
        {
            get
            {
                return _promotionVisibility;
            }
            set
            {
                SetProperty(ref _promotionVisibility, value);
            }
        }

        /// <summary>
        /// Construct the View Model from a shopping cart item
        /// </summary>
        /// <param name="item">the shopping cart item</param>
        public CartItemViewModel(ShoppingCartItem item)
        {
            Product = item.Product;
            // Promotion must be assigned before the check below, which reads it to pick the layout
            // and the price sign.
            Promotion = item.Promotion;
            Quantity = item.Quantity;
            ScannedBarcode = item.ScannedBarcode;
         
            // Exactly one of DefaultVisibility and PromotionVisibility is Visible. The default
            // layout shows unless a promotion is attached.
            DefaultVisibility = Visibility.Visible;
            PromotionVisibility = Visibility.Collapsed;
            if (Promotion != null)
            {
                // A promoted line shows its price as negative. The sign is flipped on
                // Product.Price itself, so Price reads negated from here on.
                Product.Price = -Product.Price;
                DefaultVisibility = Visibility.Collapsed;
                PromotionVisibility = Visibility.Visible;
            }
            // The command is created last, after all displayed state is set.
            SelectProductCommand = new RelayCommand(SelectProduct);
        }

        /// <summary>
        /// Displays the ProductControl with the Product information.
        /// </summary>
        private void SelectProduct()
        {
            ProductInfoViewModel viewModel = App.Current.Services.GetService<ProductInfoViewModel>();
            // The ProductInfoViewModel is filled with this item before the message is sent, so the
            // dialog opens already showing it.
            viewModel.SetProductInfo(this);
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = typeof(ProductInfoControl),
                DialogTimeout = new DialogTimeoutMessage { Name = "ProductInfo", Timeout = 15000 },
                Notification = "ShowProductInfo"
            });
        }
    }
}
