/*
 * Backs a product detail dialog for one cart item: it shows localized field labels, a placeholder
 * image and the product's barcodes behind a tap-to-reveal toggle, and lets the user add or remove
 * that product in the shopping cart. A caller hands in the item through SetProductInfo. The view's
 * load command then subscribes to cart changes and to dialog timeout messages, and the unload
 * command removes both. On every cart change the matching cart line is looked up by product Id and
 * wrapped in a fresh CartItemViewModel, so the dialog follows the cart. Closing, by button or by
 * timeout, is a CloseDialog message sent through the shared messenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;
using Service.ShoppingCart;
using Service.TemperatureMonitor;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Ui.Kiosk;

namespace Ui.Kiosk
{
    public class ProductInfoViewModel : ObservableObject
    {
        private CartItemViewModel _selectedProduct;
        private string _productBarcodes;
        private Visibility _productBarcodesVisibility;
        private string _qtyText;
        private string _productBarcodesText;
        private string _priceText;
        private string _taxRateText;
        private string _depositText;
        private string _discountText;
        private string _feeText;
        private string _doneText;
        private ImageSource productImagePath;
        private ImageSource imageSource;
        private ImageSource nutImageSource;
        public ICommand AddProductCommand { get; private set; }
        public ICommand RemoveProductCommand { get; private set; }
        public ICommand CancelDialogCommand { get; private set; }
        public ICommand ToggleBarcodesCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand ShowNutriInfoCommand { get; private set; }
        /// <summary>
        /// Chooses between the full barcode list and the "VIEW" prompt. It carries over between
        /// selected products that have barcodes and is reset only when a product without barcodes
        /// is selected.
        /// </summary>
        private bool barcodesShown = false;

        IShoppingCartService shoppingCartService;
        ILanguageService languageService;
        IEquipmentRepository equipmentRepository;
        List<ProductImage> ProductsImages;


        /// <summary>
        /// ShowBarcodes runs before the change notification, so the barcode text and visibility are
        /// already updated when the view re-reads SelectedProduct. The value must not be null,
        /// because ShowBarcodes reads its Product.
        /// </summary>
        public CartItemViewModel SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                _selectedProduct = value;
                ShowBarcodes();
                OnPropertyChanged("SelectedProduct");


            }
        }
        public string ProductBarcodes
        {
            get => _productBarcodes;
            set
            {
                _productBarcodes = value;
                OnPropertyChanged("ProductBarcodes");
            }
        }
        public Visibility ProductBarcodesVisibility
        {
            get => _productBarcodesVisibility;
            set
            {
                _productBarcodesVisibility = value;
                OnPropertyChanged("ProductBarcodesVisibility");
            }
        }
        public string QTYText
        {
            get => _qtyText;
            set
            {
                _qtyText = value;
                OnPropertyChanged("QTYText");
            }
        }
        public string ProductBarcodesText
        {
            get => _productBarcodesText;
            set
            {
                _productBarcodesText = value;
                OnPropertyChanged("ProductBarcodesText");
            }
        }
        public string PriceText
        {
            get => _priceText;
            set
            {
                _priceText = value;
                OnPropertyChanged("PriceText");
            }
        }
        public string TaxRateText
        {
            get => _taxRateText;
            set
            {
                _taxRateText = value;
                OnPropertyChanged("TaxRateText");
            }
        }
        public string DepositText
        {
            get => _depositText;
            set
            {
                _depositText = value;
                OnPropertyChanged("DepositText");
            }
        }
        public string DiscountText
        {
            get => _discountText;
            set
            {
                _discountText = value;
                OnPropertyChanged("DiscountText");
            }
        }
        public string FeeText
        {
            get => _feeText;
            set
            {
                _feeText = value;
                OnPropertyChanged("FeeText");
            }
        }
        public string DoneText
        {
            get => _doneText;
            set
            {
                _doneText = value;
                OnPropertyChanged("DoneText");
            }
        }
        public ImageSource ProductImagePath
        {
            get => productImagePath;
            set
            {
                productImagePath = value;
                OnPropertyChanged("ProductImagePath");
            }
        }
        public ImageSource ImageSource
        {
            get => imageSource;
            set
            {
                imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }
        public ImageSource NutImageSource
        {
            get => nutImageSource;
            set
            {
                nutImageSource = value;
                OnPropertyChanged("NutImageSource");
            }
        }

        public ProductInfoViewModel(IShoppingCartService shoppingCartService, ILanguageService lngSvc, IEquipmentRepository equipmentRepository)
        {
            this.shoppingCartService = shoppingCartService;
            this.languageService = lngSvc;
            this.equipmentRepository = equipmentRepository;
            AddProductCommand = new RelayCommand<Product>(AddProduct);
            RemoveProductCommand = new RelayCommand<Product>(RemoveProduct);
            CancelDialogCommand = new RelayCommand<object>(CancelDialog);
            ToggleBarcodesCommand = new RelayCommand(ToggleBarcodes);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);            

        }

        /// <summary>
        /// Mirrors ViewLoaded so that the cart handler and the messenger registration are both
        /// removed; the next load then adds exactly one handler again instead of stacking them.
        /// </summary>
        private void ViewUnloaded()
        {
            shoppingCartService.ShoppingCart.CollectionChanged -= ShoppingCart_CollectionChanged;
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
        }

        private void ViewLoaded()
        {
            shoppingCartService.ShoppingCart.CollectionChanged += ShoppingCart_CollectionChanged;
            // The timeout message may arrive off the UI thread, so closing is marshalled through
            // the dispatcher.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) => Application.Current.Dispatcher.Invoke(() => CancelDialog(null)));
            // Labels are reread on every load, so a language change between openings shows up the
            // next time the dialog loads.
            QTYText = languageService.GetValue("QTY");
            ProductBarcodesText = languageService.GetValue("PRODUCT_BARCODES");
            PriceText = languageService.GetValue("PRICE");
            TaxRateText = languageService.GetValue("TAXRATE");
            DepositText = languageService.GetValue("DEPOSIT");
            DiscountText = languageService.GetValue("DISCOUNT");
            FeeText = languageService.GetValue("FEE");
            DoneText = languageService.GetValue("DONE");
            // Both image properties point at the same placeholder bitmap, loaded from a relative
            // path.
            ImageSource = new BitmapImage(new System.Uri("../Images/NoCamera.jpg", System.UriKind.Relative));
            ProductImagePath = ImageSource;
        }
        private void ProductInfoViewModel_ServicesRestarted(object sender, System.EventArgs e)
        {
            shoppingCartService.ShoppingCart.CollectionChanged += ShoppingCart_CollectionChanged;
        }
        private void ToggleBarcodes()
        {
            barcodesShown = !barcodesShown;
            ShowBarcodes();
        }

        /// <summary>
        /// The argument is ignored, which lets the timeout handler call this with null.
        /// </summary>
        private void CancelDialog(object obj)
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = null, Notification = "CloseDialog" });
        }

        /// <summary>
        /// Acts on SelectedProduct rather than the command parameter, passing true straight to the
        /// cart service.
        /// </summary>
        private void RemoveProduct(Product product)
        {
            shoppingCartService.RemoveItem(SelectedProduct.Product, true);
        }

        /// <summary>
        /// Adds the selected product through the cart service with the barcode it was scanned with
        /// and 0 as the third argument; the command parameter is not used.
        /// </summary>
        private void AddProduct(Product product)
        {
            shoppingCartService.AddItem(SelectedProduct.Product, SelectedProduct.ScannedBarcode, 0);
        }

        private void ShoppingCart_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Dispatcher.Invoke runs the refresh synchronously on the UI thread because
            // SelectedProduct feeds bound properties. If the product no longer has a cart line,
            // SelectedProduct is left as it was, so the dialog keeps showing its last state.
            Application.Current.Dispatcher.Invoke(() =>
             {
                 ShoppingCartItem searchitem = shoppingCartService.GetShoppingCart().Where(i => SelectedProduct.Product.Id == i.Product.Id).FirstOrDefault();
                 if (searchitem != null)
                 {
                     SelectedProduct = new CartItemViewModel(searchitem);
                 }
             });

        }

        /// <summary>
        /// Entry point for the caller that opens the dialog; it sets the item through the property
        /// so the barcode row is prepared at once.
        /// </summary>
        public void SetProductInfo(CartItemViewModel item)
        {
            SelectedProduct = item;
        }

        /// <summary>
        /// Example: barcodes "111,222" show as "VIEW" until toggled, then as "111, 222". A null
        /// product or an empty barcode string hides the row, clears the text and resets the toggle.
        /// </summary>
        void ShowBarcodes()
        {
            if (SelectedProduct.Product == null || string.IsNullOrEmpty(SelectedProduct.Product.Barcodes))
            {
                ProductBarcodesVisibility = Visibility.Collapsed;
                barcodesShown = false;
                ProductBarcodes = string.Empty;
            }
            else
            {
                ProductBarcodesVisibility = Visibility.Visible;
                ProductBarcodes = barcodesShown ? SelectedProduct.Product.Barcodes.Replace(",", ", ") : "VIEW";
            }
        }

    }
}
