/*
 * Backs the horizontal button bar: localized labels, a cart badge with the total item quantity,
 * and visibility flags that pick a button layout for the screen's shape. Loading reads the labels,
 * subscribes to language-change messages and to the shopping cart's CollectionChanged event, seeds
 * the badge once and picks the layout from the work area; unloading removes both subscriptions.
 * The buttons navigate by sending messenger messages: cart and all products swap the main content,
 * while account and help open dialogs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using Service.ShoppingCart;
using Service.UcbMonitor;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ui.Kiosk
{
    public class HorizontalButtonMenuViewModel : ObservableObject
    {
        // Commands
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand ViewCartCommand { get; private set; }
        public ICommand UserAccountCommand { get; private set; }
        public ICommand AllProductsCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }

        // Text
        private string searchText;
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                searchText = value;
                OnPropertyChanged("SearchText");
            }
        }
        private string allProductsText;
        public string AllProductsText
        {
            get
            {
                return allProductsText;
            }
            set
            {
                allProductsText = value;
                OnPropertyChanged("AllProductsText");
            }
        }
        private string accountText;
        public string AccountText
        {
            get
            {
                return accountText;
            }
            set
            {
                accountText = value;
                OnPropertyChanged("AccountText");
            }
        }
        private string viewCartText;
        public string ViewCartText
        {
            get
            {
                return viewCartText;
            }
            set
            {
                viewCartText = value;
                OnPropertyChanged("ViewCartText");
            }
        }
        private string helpText;
        public string HelpText
        {
            get
            {
                return helpText;
            }
            set
            {
                helpText = value;
                OnPropertyChanged("HelpText");
            }
        }
        /// <summary>
        /// Total item quantity as text; empty when the cart is empty so the badge shows nothing.
        /// </summary>
        private string cartItemsCount;
        public string CartItemsCount
        {
            get
            {
                return cartItemsCount;
            }
            set
            {
                cartItemsCount = value;
                OnPropertyChanged("CartItemsCount");
            }
        }
        private string scanBelowText;
        public string ScanBelowText
        {
            get { return scanBelowText; }
            set { scanBelowText = value; OnPropertyChanged("ScanBelowText"); }
        }

        // Icons
        private string questionCircleImageSource;
        public string QuestionCircleImageSource
        {
            get { return questionCircleImageSource; }
            set { questionCircleImageSource = value; OnPropertyChanged(nameof(QuestionCircleImageSource)); }
        }
        private string keypadImageSource;
        public string KeypadImageSource
        {
            get { return keypadImageSource; }
            set { keypadImageSource = value; OnPropertyChanged(nameof(KeypadImageSource)); }
        }
        private string dollarSignImageSource;
        public string DollarSignImageSource
        {
            get { return dollarSignImageSource; }
            set { dollarSignImageSource = value; OnPropertyChanged(nameof(DollarSignImageSource)); }
        }
        private ImageSource barcodeImage;
        public ImageSource BarcodeImage
        {
            get { return barcodeImage; }
            set { barcodeImage = value; OnPropertyChanged(nameof(BarcodeImage)); }
        }
        private ImageSource shoppingCartImageSource;
        public ImageSource ShoppingCartImageSource
        {
            get { return shoppingCartImageSource; }
            set { shoppingCartImageSource = value; OnPropertyChanged(nameof(ShoppingCartImageSource)); }
        }

        // Visibility
        private Visibility searchVisibility;
        public Visibility SearchVisibility
        {
            get
            {
                return searchVisibility;
            }
            set
            {
                searchVisibility = value;
                OnPropertyChanged("SearchVisibility");
            }
        }
        private Visibility allProductsVisibility;
        public Visibility AllProductsVisibility
        {
            get
            {
                return allProductsVisibility;
            }
            set
            {
                allProductsVisibility = value;
                OnPropertyChanged("AllProductsVisibility");
            }
        }
        private Visibility accountVisibility;
        public Visibility AccountVisibility
        {
            get
            {
                return accountVisibility;
            }
            set
            {
                accountVisibility = value;
                OnPropertyChanged("AccountVisibility");
            }
        }
        private Visibility helpVisibility;
        public Visibility HelpVisibility
        {
            get
            {
                return helpVisibility;
            }
            set
            {
                helpVisibility = value;
                OnPropertyChanged("HelpVisibility");
            }
        }
        /// <summary>
        /// Large and small cart buttons are alternatives; every branch of Loaded sets one Visible
        /// and the other Hidden.
        /// </summary>
        private Visibility viewCartButtonLarge;
        public Visibility ViewCartButtonLarge
        {
            get
            {
                return viewCartButtonLarge;
            }
            set
            {
                viewCartButtonLarge = value;
                OnPropertyChanged("ViewCartButtonLarge");
            }
        }
        private Visibility viewCartButtonSmall;
        public Visibility ViewCartButtonSmall
        {
            get
            {
                return viewCartButtonSmall;
            }
            set
            {
                viewCartButtonSmall = value;
                OnPropertyChanged("ViewCartButtonSmall");
            }
        }
        /// <summary>
        /// Badge shown over the cart icon; visible only while the cart holds at least one unit.
        /// </summary>
        private Visibility cartCircleVisibility;
        public Visibility CartCircleVisibility
        {
            get { return cartCircleVisibility; }
            set { cartCircleVisibility = value; OnPropertyChanged("CartCircleVisibility"); }
        }
        /// <summary>
        /// The two portrait rows are alternatives chosen by the scanner position setting; the
        /// landscape row shows only when the work area is wider than tall.
        /// </summary>
        private Visibility potraitHorizontalButtonsVisibility;
        public Visibility PotraitHorizontalButtonsVisibility
        {
            get { return potraitHorizontalButtonsVisibility; }
            set { potraitHorizontalButtonsVisibility = value; OnPropertyChanged("PotraitHorizontalButtonsVisibility"); }

        }
        private Visibility potrait365HorizontalButtonsVisibility;
        public Visibility Potrait365HorizontalButtonsVisibility
        {
            get { return potrait365HorizontalButtonsVisibility; }
            set { potrait365HorizontalButtonsVisibility = value; OnPropertyChanged("Potrait365HorizontalButtonsVisibility"); }

        }
        private Visibility landscapeHorizontalButtonsVisibility;
        public Visibility LandscapeHorizontalButtonsVisibility
        {
            get { return landscapeHorizontalButtonsVisibility; }
            set { landscapeHorizontalButtonsVisibility = value; OnPropertyChanged("LandscapeHorizontalButtonsVisibility"); }
        }

        // List
        private ObservableCollection<CartItemViewModel> _cartItems;
        /// <summary>
        /// Replaced with a fresh empty collection on every load.
        /// </summary>
        public ObservableCollection<CartItemViewModel> CartItems
        {
            get { return _cartItems; }
            set { _cartItems = value; OnPropertyChanged(nameof(CartItems)); }
        }

        // Services
        private ILanguageService languageService;
        private IShoppingCartService shoppingCartService;
        /// <summary>
        /// Read only to choose between the two portrait button rows.
        /// </summary>
        private IConfigurationService configurationService;

        public HorizontalButtonMenuViewModel(ILanguageService languageService, IShoppingCartService shoppingCartService, IConfigurationService configurationService)
        {
            this.languageService = languageService;
            this.shoppingCartService = shoppingCartService;
            this.configurationService = configurationService;

            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            ViewCartCommand = new RelayCommand(ViewCart);
            UserAccountCommand = new RelayCommand(UserAccount);
            AllProductsCommand = new RelayCommand(AllProducts);
            HelpCommand = new RelayCommand(Help);

            // Interpolation turns each resource into its string form, so these sources bind as
            // text; a missing key gives null, which interpolates to an empty string.
            QuestionCircleImageSource = $"{(Application.Current.Resources["QuestionCircleImageSource"])}";
            KeypadImageSource = $"{(Application.Current.Resources["KeypadImageSource"])}";
            DollarSignImageSource = $"{(Application.Current.Resources["DollarSignImageSource"])}";
            // These two are cast directly, so the resources must be ImageSource objects; a missing
            // key gives null and a resource of another type throws InvalidCastException.
            BarcodeImage = (ImageSource)Application.Current.Resources["BarcodeImage"];
            ShoppingCartImageSource = (ImageSource)Application.Current.Resources["ShoppingCartImageSource"];
        }

        private void Loaded()
        {
            // Labels are read before subscribing, so the bar shows text even if no language change
            // message ever arrives.
            GetText();
            CartCircleVisibility = Visibility.Hidden;
            WeakReferenceMessenger.Default.Register<ChangeLanguageMessage>(this, (r, m) => { UpdateText(m); });
            CartItems = new ObservableCollection<CartItemViewModel>();
            // Pairs with the removal in Unloaded; without it each load would add another handler
            // and the cart would keep this view model referenced.
            shoppingCartService.ShoppingCart.CollectionChanged += ShoppingCart_CollectionChanged;
            // Called once by hand with null arguments to seed the badge from the cart's current
            // contents; the handler does not read its arguments.
            ShoppingCart_CollectionChanged(this, null);
            // The work area excludes the taskbar, so orientation is judged from usable space;
            // wider than tall counts as landscape, and a square area counts as portrait.
            if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
            {
                // Landscape
                if (SystemParameters.WorkArea.Width < 1080 || SystemParameters.WorkArea.Height < 1080)
                {
                    ViewCartButtonSmall = Visibility.Hidden;
                    ViewCartButtonLarge = Visibility.Visible;
                }
                else
                {
                    ViewCartButtonSmall = Visibility.Hidden;
                    ViewCartButtonLarge = Visibility.Visible;
                }
            }
            else
            {
                // Portrait
                if (SystemParameters.WorkArea.Width < 1080)
                {
                    ViewCartButtonSmall = Visibility.Visible;
                    ViewCartButtonLarge = Visibility.Hidden;
                }
                else
                {
                    ViewCartButtonSmall = Visibility.Hidden;
                    ViewCartButtonLarge = Visibility.Visible;
                }
            }
            // Second pass over the same orientation test, this time for which button row shows;
            // Hidden keeps a row's space in the layout while Collapsed gives it up.
            if (SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height)
            {
                // Landscape
                PotraitHorizontalButtonsVisibility = Visibility.Hidden;
                Potrait365HorizontalButtonsVisibility = Visibility.Hidden; 
                LandscapeHorizontalButtonsVisibility = Visibility.Visible;
            }
            else
            {
                // Portriat
                if (!configurationService.GetValue(SettingNames.SCANNER_POSITION, true))
                {
                    Potrait365HorizontalButtonsVisibility = Visibility.Visible;
                    PotraitHorizontalButtonsVisibility = Visibility.Collapsed;
                    
                }
                else
                {
                    Potrait365HorizontalButtonsVisibility = Visibility.Collapsed;
                    PotraitHorizontalButtonsVisibility = Visibility.Visible;
                }

                LandscapeHorizontalButtonsVisibility = Visibility.Hidden;
            }

        }

        private void ShoppingCart_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Counts units, not lines: each sale item adds its Quantity. E.g. two lines with
            // quantities 2 and 3 give "5" and show the badge.
            var cartItems = shoppingCartService.GetShoppingCart().ToSaleItems();
            int count = 0;
            foreach (var item in cartItems)
            {
                count += item.Quantity;
            }
            if(count > 0)
            {
                CartItemsCount = count.ToString();
                CartCircleVisibility = Visibility.Visible;
            }
            else if(count == 0)
            {
                CartItemsCount = string.Empty;
                CartCircleVisibility = Visibility.Hidden;
            }
        }

        private void GetText()
        {

            SearchText = languageService.GetValue("SEARCH");
            AllProductsText = languageService.GetValue("ALL_PRODUCTS"); 
            AccountText = languageService.GetValue("ACCOUNT");
            HelpText = languageService.GetValue("HELP");
            ViewCartText = languageService.GetValue("VIEW_CART");
            ScanBelowText = languageService.GetValue("SCAN_BELOW");
        }

        /// <summary>
        /// The message content is not read; every label is simply re-read from the language
        /// service.
        /// </summary>
        private void UpdateText(ChangeLanguageMessage msg)
        {
            GetText();
           
        }

        private void Unloaded()
        {
            // Undoes both subscriptions made in Loaded, so a later load registers again without a
            // duplicate messenger registration or a second cart handler.
            WeakReferenceMessenger.Default.Unregister<ChangeLanguageMessage>(this);
            shoppingCartService.ShoppingCart.CollectionChanged -= ShoppingCart_CollectionChanged;
        }

        private void ViewCart()
        {
            // Cart and all products replace the main content area rather than opening a dialog.
            WeakReferenceMessenger.Default.Send(new SwitchCurrentContentViewMessage()
            {
                UserControlType = typeof(ShoppingCartControl),
                Notification = "SwitchCurrentViewContent"
            });
        }
        private void UserAccount()
        {
            // The account button opens the stored-value user input as a dialog.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(StoredValueManageUserInputControl),
                Notification = "UserAccount"
            });
        }
        private void Help()
        {
            var helpViewModel = App.Current.Services.GetService<HelpViewModel>();
            // The flag is set on the instance the container returns, before the dialog is
            // requested, because HelpViewModel reads it only in its ViewLoaded to choose the
            // company contact keys.
            helpViewModel.CompanyInfo = true;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(HelpControl),
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Timeout = 15000
                }
            });
        }

        private void AllProducts()
        {
            WeakReferenceMessenger.Default.Send(new SwitchCurrentContentViewMessage()
            {
                UserControlType = typeof(ProductSearchControl),
                Notification = "SwitchCurrentViewContent"
            });
        }
    }
}
