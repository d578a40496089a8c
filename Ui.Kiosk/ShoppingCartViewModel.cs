/*
 * Drives the kiosk cart screen. While the shopping cart service reports that the cart can be
 * checked out, it lists the cart lines, each followed by a matching promotion line, and the
 * totals; otherwise it hides the cart and rotates poster advertisements. Loaded subscribes to
 * cart, activity, middleware and timer events and registers for language changes, and Unloaded
 * detaches the same handlers, so the two must run as a balanced pair. Cart changes, cancellations
 * and advertisement updates lead into DisplayProducts or LoadAdvertisements on the UI dispatcher.
 * Dialogs and other views are opened by sending WeakReferenceMessenger messages, with their data
 * set beforehand on view models taken from the app's service provider. Ad rotation alternates
 * between a fade storyboard and a one-shot three-second timer, and the shared DisplayPromos flag
 * decides whether the timer carries it on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Middleware;
using Service.Session;
using Service.ShoppingCart;
using Service.UdpMessage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Timer = System.Timers.Timer;

namespace Ui.Kiosk;

/// <summary>
/// ShoppingCartView sets this as its DataContext in its constructor, so the properties below are
/// its binding sources, and each setter raises PropertyChanged under the property's own name.
/// </summary>
public class ShoppingCartViewModel : ObservableObject
{
    /// <summary>
    /// Written to only by the two catch blocks of the advertisement rotation.
    /// </summary>
    private readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

    public ICommand ViewLoadedCommand { get; private set; }
    public ICommand ViewUnloadedCommand { get; private set; }
    public ICommand ReturnWelcome { get; private set; }
    public ICommand ButtonLeft_Click { get; private set; }
    public ICommand ButtonRight_Click { get; private set; }
    public ICommand ListBoxTest_Loaded { get; private set; }
    public ICommand ProductInfoCommand { get; private set; }
    public ICommand CheckoutCommand { get; private set; }
    public ICommand EmptyCartCommand { get; private set; }
    public ICommand AddProductCommand { get; private set; }
    public ICommand RemoveProductCommand { get; private set; }
    public ICommand AddCommand { get; private set; }
    public ICommand SelectPromoCommand { get; private set; }

    #region Private Member Property Variables
    private Visibility advertisementVisibility;
    private Visibility cartVisibility;
    /// <summary>
    /// Starts as an empty total so bindings to Totals have an object before the first
    /// CalculateTotals replaces it.
    /// </summary>
    private ShoppingCartTotal totals = new ShoppingCartTotal();
    /// <summary>
    /// Stays null until Loaded creates it, and DisplayProducts calls Clear on it first, so Loaded
    /// must run before any cart refresh.
    /// </summary>
    private ObservableCollection<CartItemViewModel> _cartItems;
    private CartTotal[] _cartTotals;
    private Grid _advertisementContent;
    /// <summary>
    /// Used as a star row height: zero collapses the tiered discount row, and CalculateTotals sets
    /// 0.05 when a tiered discount exists.
    /// </summary>
    private GridLength tieredDiscountHeight;
    private decimal? _grandTotalValue;
    private string _welcomeText;
    private string cartHeaderText;
    private string checkoutText;
    private string tieredDiscountText;
    private string tieredDiscountSaveText;
    private decimal tieredDiscountAmount;
    private string qtyText;
    private string modfyText;
    private string descriptionText;
    private string priceText;
    private string cancelText;
    private string subtotalText;
    private decimal subtotalAmount;
    private string promotionalDiscountText;
    private decimal promotionalDiscountAmount;
    private string taxText;
    private decimal taxAmount;
    private string depositText;
    private decimal depositAmount;
    private string feeText;
    private decimal feeAmount;
    private string totalText;
    private GridLength cartHeight;
    private string addMoreText;

    #endregion

    #region Public Member Property Variables

    /// <summary>
    /// Always set together with CartVisibility, to the opposite value, by ShowCart and HideCart.
    /// </summary>
    public Visibility AdvertisementVisibility { get => advertisementVisibility; set { advertisementVisibility = value; OnPropertyChanged("AdvertisementVisibility"); } }

    public Visibility CartVisibility { get => cartVisibility; set { cartVisibility = value; OnPropertyChanged("CartVisibility"); } }
    /// <summary>
    /// CalculateTotals replaces this with the service's result and then reads the backing field
    /// totals, which holds the same object.
    /// </summary>
    public ShoppingCartTotal Totals { get => totals; set { totals = value; OnPropertyChanged("Totals"); } }
    /// <summary>
    /// DisplayProducts assigns a new collection here, so bindings first switch to it and then see
    /// each Add.
    /// </summary>
    public ObservableCollection<CartItemViewModel> CartItems { get => _cartItems; set { _cartItems = value; OnPropertyChanged("CartItems"); } }
    public CartTotal[] CartTotals { get => _cartTotals; set { _cartTotals = value; OnPropertyChanged("CartTotals"); } }
    public Grid AdvertisementContent { get => _advertisementContent; set { _advertisementContent = value; OnPropertyChanged("AdvertisementContent"); } }
    public GridLength TieredDiscountHeight { get => tieredDiscountHeight; set { tieredDiscountHeight = value; OnPropertyChanged("TieredDiscountHeight"); } }
    public decimal? GrandTotalValue { get => _grandTotalValue; set { _grandTotalValue = value; OnPropertyChanged("GrandTotalValue"); } }
    public string WelcomeText { get => _welcomeText; set { _welcomeText = value; OnPropertyChanged("WelcomeText"); } }
    /// <summary>
    /// Refilled from the equipment repository on every Loaded.
    /// </summary>
    public List<Product> ProductsList { get; set; }
    public string CartHeaderText { get => cartHeaderText; set { cartHeaderText = value; OnPropertyChanged("CartHeaderText"); } }
    public string CheckoutText { get => checkoutText; set { checkoutText = value; OnPropertyChanged("CheckoutText"); } }
    public string TieredDiscountText { get => tieredDiscountText; set { tieredDiscountText = value; OnPropertyChanged("TieredDiscountText"); } }
    public string TieredDiscountSaveText { get => tieredDiscountSaveText; set { tieredDiscountSaveText = value; OnPropertyChanged("TieredDiscountSaveText"); } }
    public decimal TieredDiscountAmount { get => tieredDiscountAmount; set { tieredDiscountAmount = value; OnPropertyChanged("TieredDiscountAmount"); } }
    public string QTYText { get => qtyText; set { qtyText = value; OnPropertyChanged("QTYText"); } }
    public string ModifyText { get => modfyText; set { modfyText = value; OnPropertyChanged("ModifyText"); } }
    public string DescriptionText { get => descriptionText; set { descriptionText = value; OnPropertyChanged("DescriptionText"); } }
    public string PriceText { get => priceText; set { priceText = value; OnPropertyChanged("PriceText"); } }
    /// <summary>
    /// Backed by cancelText and filled by GetText with the CANCEL_TRANSACTION language string.
    /// </summary>
    public string EmptyCardText { get => cancelText; set { cancelText = value; OnPropertyChanged("EmptyCardText"); } }
    public string SubtotalText { get => subtotalText; set { subtotalText = value; OnPropertyChanged("SubtotalText"); } }
    public decimal SubtotalAmount { get => subtotalAmount; set { subtotalAmount = value; OnPropertyChanged("SubtotalAmount"); } }
    public string PromotionalDiscountText { get => promotionalDiscountText; set { promotionalDiscountText = value; OnPropertyChanged("PromotionalDiscountText"); } }
    public decimal PromotionalDiscountAmount { get => promotionalDiscountAmount; set { promotionalDiscountAmount = value; OnPropertyChanged("PromotionalDiscountAmount"); } }
    public string TaxText { get => taxText; set { taxText = value; OnPropertyChanged("TaxText"); } }
    public decimal TaxAmount { get => taxAmount; set { taxAmount = value; OnPropertyChanged("TaxAmount"); } }
    public string DepositText { get => depositText; set { depositText = value; OnPropertyChanged("DepositText"); } }
    public decimal DepositAmount { get => depositAmount; set { depositAmount = value; OnPropertyChanged("DepositAmount"); } }
    public string FeeText { get => feeText; set { feeText = value; OnPropertyChanged("FeeText"); } }
    public decimal FeeAmount { get => feeAmount; set { feeAmount = value; OnPropertyChanged("FeeAmount"); } }
    public string TotalText { get => totalText; set { totalText = value; OnPropertyChanged("TotalText"); } }
    public string AddMoreText { get => addMoreText; set { addMoreText = value; OnPropertyChanged("AddMoreText"); } }
    public GridLength CartHeight { get => cartHeight; set { cartHeight = value; OnPropertyChanged("CartHeight"); } }
    /// <summary>
    /// Holds the product between AgeRestriction and ReSendTheProduct, which adds it to the cart
    /// after the age dialog.
    /// </summary>
    private Product productToSend;
    public Product ProductToSend { get => productToSend; set { productToSend = value; OnPropertyChanged("ProductToSend"); } }
    /// <summary>
    /// Holds the barcode scanned with ProductToSend, passed along with it by ReSendTheProduct.
    /// </summary>
    private string scannedBarcodeToSend;
    public string ScannedBarcodeToSend { get => scannedBarcodeToSend; set { scannedBarcodeToSend = value; OnPropertyChanged("ScannedBarcodeToSend"); } }
    private string shoppingCartAddImageSource;
    /// <summary>
    /// Set in Loaded through string interpolation, so a missing application resource yields an
    /// empty string rather than null.
    /// </summary>
    public string ShoppingCartAddImageSource
    {
        get => shoppingCartAddImageSource;
        set
        {
            shoppingCartAddImageSource = value;
            OnPropertyChanged("ShoppingCartAddImageSource");
        }
    }
    #endregion

    #region Private Member Variables

    /// <summary>
    /// Holds the posters currently on show. It stays null until LoadAdvertisements first runs, and
    /// SelectAdvertisement looks ads up here by Id.
    /// </summary>
    private List<Advertisement> advertisements;
    /// <summary>
    /// Index of the next poster to show. StartNextAdvertisement wraps it to 0 once it reaches the
    /// list count.
    /// </summary>
    private int CurrentPromoIndex = 0;
    /// <summary>
    /// One-shot timer that spaces one poster from the next. It is started after a fade storyboard
    /// completes, after a failed poster, or when no posters exist.
    /// </summary>
    private Timer delayTimer;
    /// <summary>
    /// Gate for the timer callback: a tick only starts the next poster while this is true, and
    /// DisplayProducts and Unloaded turn it off.
    /// </summary>
    private bool DisplayPromos = false;
    /// <summary>
    /// Holds the current poster's storyboard so its Completed handler can be detached when the
    /// storyboard finishes or fails.
    /// </summary>
    private Storyboard story;
    private ICreditHandlerService creditHandlerService;
    private IMiddlewareService middlewareService;
    private IShoppingCartService shoppingCartService;
    private ILanguageService languageService;
    private IConfigurationService configuration;
    private IUdpMessageService udpMessageService;
    private IEquipmentRepository equipmentRepository;
    private ISessionService sessionService;
    /// <summary>
    /// Taken from the session in Loaded and reused in Unloaded, so the same instance has its
    /// CardReadError handler removed.
    /// </summary>
    private IShoppingActivity shoppingActivity;
    private IDeviceService deviceService;
    #endregion

    /// <summary>
    /// Only stores the services and builds commands; no events are subscribed here, so the view
    /// model stays inert until ViewLoadedCommand runs Loaded.
    /// </summary>
    public ShoppingCartViewModel(ISessionService sessionService, IEquipmentRepository equipmentRepository, ICreditHandlerService creditHandlerService,
        IMiddlewareService middlewareService, IShoppingCartService shoppingCartService, ILanguageService languageService, IConfigurationService configuration, IUdpMessageService udpMessageService, IDeviceService deviceService)
    {
        this.creditHandlerService = creditHandlerService;
        this.middlewareService = middlewareService;
        this.shoppingCartService = shoppingCartService;
        this.languageService = languageService;
        this.configuration = configuration;
        this.udpMessageService = udpMessageService;
        this.equipmentRepository = equipmentRepository;
        this.sessionService = sessionService;
        this.deviceService = deviceService;

        ViewLoadedCommand = new RelayCommand(Loaded);
        ViewUnloadedCommand = new RelayCommand(Unloaded);
        ProductInfoCommand = new RelayCommand<CartItemViewModel>(ProductDisplayInfo);
        CheckoutCommand = new RelayCommand(CheckOut);
        EmptyCartCommand = new RelayCommand(EmptyCart);
        AddProductCommand = new RelayCommand<CartItemViewModel>(AddProduct);
        RemoveProductCommand = new RelayCommand<CartItemViewModel>(RemoveProduct);
        AddCommand = new RelayCommand(ContinueShopping);
        SelectPromoCommand = new RelayCommand<int>(SelectAdvertisement);

        // AutoReset is false, so each Start produces a single Elapsed three seconds later, and
        // every rotation step must start the timer again.
        delayTimer = new Timer();
        delayTimer.Interval = 3000d;
        delayTimer.AutoReset = false;

        // Created here because StartNextAdvertisement clears the children of this grid before any
        // poster has been shown.
        AdvertisementContent = new Grid();
        // The tiered discount row starts collapsed with empty texts until CalculateTotals finds a
        // tiered discount.
        TieredDiscountHeight = new GridLength(0, GridUnitType.Star);
        TieredDiscountText = string.Empty;
        TieredDiscountSaveText = string.Empty;
        TieredDiscountAmount = 0.0M;

        if (SystemParameters.WorkArea.Width > 1000)
        {
            CartHeight = new GridLength(3, GridUnitType.Star);
        }
        else
        {
            CartHeight = new GridLength(3, GridUnitType.Star);
        }
    }

    /// <summary>
    /// Reads every cart label from the language service, then tells the welcome header what to
    /// show. While the cart is not visible it sends the welcome texts, with a bottom line only for
    /// the Soft and Glam themes; while the cart is visible it sends the cart and pay prompts. It
    /// runs on load, on each language change and from ShowCart and HideCart, so CartVisibility must
    /// already hold its new value.
    /// </summary>
    private void GetText()
    {
        // Application resources may name which language keys to use. When a resource is missing,
        // its own name serves as the key; for example, with no WELCOME_MESSAGE_TOP resource the
        // lookup becomes GetValue("WELCOME_MESSAGE_TOP").
        string topText = Application.Current.Resources["WELCOME_MESSAGE_TOP"] != null ? Application.Current.Resources["WELCOME_MESSAGE_TOP"].ToString() : "WELCOME_MESSAGE_TOP";
        string bottomText = Application.Current.Resources["WELCOME_MESSAGE_BOTTOM"] != null ? Application.Current.Resources["WELCOME_MESSAGE_BOTTOM"].ToString() : "WELCOME_MESSAGE_BOTTOM";
        string checkoutKey = Application.Current.Resources["CHECKOUT"] != null ? Application.Current.Resources["CHECKOUT"].ToString() : "CHECKOUT";

        CheckoutText = languageService.GetValue(checkoutKey);
        QTYText = languageService.GetValue("QTY");
        ModifyText = languageService.GetValue("MODIFY");
        DescriptionText = languageService.GetValue("DESCRIPTION");
        PriceText = languageService.GetValue("PRICE");
        EmptyCardText = languageService.GetValue("CANCEL_TRANSACTION");
        TotalText = languageService.GetValue("TOTAL");
        CartHeaderText = languageService.GetValue("CART");
        SubtotalText = languageService.GetValue("SUBTOTAL");
        PromotionalDiscountText = languageService.GetValue("PROMOTIONAL_DISCOUNT");
        TaxText = languageService.GetValue("TAX");
        DepositText = languageService.GetValue("DEPOSIT");
        FeeText = languageService.GetValue("FEE");
        AddMoreText = languageService.GetValue("KEEP_SHOPPING");

        // The field's default is Visibility.Visible, the enum's zero value, so the first GetText
        // in Loaded sends the cart header; DisplayProducts then calls ShowCart or HideCart, which
        // sends the matching header again.
        if (CartVisibility != Visibility.Visible)
        {
            // The configured theme string is compared with the enum names, so only the Soft and
            // Glam themes get the bottom welcome line.
            if (configuration.GetValue(SettingNames.THEME) == themeTypes.Soft.ToString() || configuration.GetValue(SettingNames.THEME) == themeTypes.Glam.ToString())
            {
                WeakReferenceMessenger.Default.Send(new WelcomeSectionMessage
                {
                    HeaderOnTheTop = languageService.GetValue(topText),
                    HeaderOnTheBottom = languageService.GetValue(bottomText)
                });
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new WelcomeSectionMessage
                {
                    HeaderOnTheTop = languageService.GetValue(topText),
                    HeaderOnTheBottom = ""
                });
            }
        }
        else
        {
            WeakReferenceMessenger.Default.Send(new WelcomeSectionMessage
            {
                HeaderOnTheTop = languageService.GetValue("YOUR_CART"),
                HeaderOnTheBottom = languageService.GetValue("PAY_GO")
            });
        }
    }

    /// <summary>
    /// Order matters here: CartItems must exist before DisplayProducts clears it, and the labels
    /// are loaded before the first display. Subscriptions come last, so the initial build does not
    /// also run from a cart event.
    /// </summary>
    private void Loaded()
    {
        ProductsList = equipmentRepository.GetProducts();
        CartItems = new ObservableCollection<CartItemViewModel>();
        GetText();
        DisplayProducts();

        // The activity fetched here is kept in a field, because Unloaded must remove its handler
        // from this same object.
        shoppingActivity = sessionService.GetActivity<IShoppingActivity>(false);

        // Each += adds another handler, so every subscription here must be matched by one in
        // Unloaded; otherwise a second load would make each event refresh the view twice.
        shoppingCartService.ShoppingCart.CollectionChanged += ShoppingCart_CollectionChanged;
        shoppingCartService.ShoppingCartCancelled += ShoppingCartService_ShoppingCartCancelled;
        shoppingCartService.ConfirmRemoval += ShoppingCartService_ConfirmRemoval;
        shoppingActivity.CardReadError += ShoppingActivity_CardReadError;
        middlewareService.AdvertisementUpdate += MiddlewareService_AdvertisementUpdate;
        // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
        // dispatches to the UI thread.
        delayTimer.Elapsed += DelayTimer_Elapsed;

        // The messenger refuses a second registration of the same recipient and message type, so
        // each Loaded must be preceded by the Unregister in Unloaded.
        WeakReferenceMessenger.Default.Register<ChangeLanguageMessage>(this, (r, m) => UpdateText(m));
        WeakReferenceMessenger.Default.Send(new WelcomeTextVisible { Visible = true, Notification = "WelcomeTextVisible" });
        WeakReferenceMessenger.Default.Send(new HeaderVisible { Visible = true, Notification = "HeaderVisible" });
        WeakReferenceMessenger.Default.Send(new HorizontalMenuVisible { Visible = true, Notification = "HorizontalMenuVisible" });
        // Hides the shell's view-cart button while the cart screen is showing; Unloaded shows it
        // again.
        WeakReferenceMessenger.Default.Send(new ViewCartButtonVisible { Visible = false });
        ShoppingCartAddImageSource = $"{Application.Current.Resources["ShoppingCartAddImageSource"]}";

    }

    /// <summary>
    /// DisplayPromos is cleared first, so a timer tick already in flight will not start another
    /// poster after the view has gone.
    /// </summary>
    private void Unloaded()
    {
        DisplayPromos = false;
        delayTimer.Elapsed -= DelayTimer_Elapsed;
        WeakReferenceMessenger.Default.Unregister<ChangeLanguageMessage>(this);
        // CartItems is non-null only once Loaded has run, so the view-cart button is restored only
        // after this view has actually loaded.
        if (CartItems != null)
            WeakReferenceMessenger.Default.Send(new ViewCartButtonVisible() { Visible = true });

        shoppingCartService.ShoppingCart.CollectionChanged -= ShoppingCart_CollectionChanged;
        shoppingCartService.ShoppingCartCancelled -= ShoppingCartService_ShoppingCartCancelled;
        shoppingCartService.ConfirmRemoval -= ShoppingCartService_ConfirmRemoval;
        shoppingActivity.CardReadError -= ShoppingActivity_CardReadError;
        middlewareService.AdvertisementUpdate -= MiddlewareService_AdvertisementUpdate;
    }

    /// <summary>
    /// Invoke runs the rebuild on the UI thread and blocks the raising thread until it finishes,
    /// because CartItems and the bound properties belong to the UI.
    /// </summary>
    private void ShoppingCart_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() => DisplayProducts());
    }

    /// <summary>
    /// A cancellation from the service takes the same path as the on-screen cancel, including the
    /// snapshot dialog and the cancelled-sale UDP message.
    /// </summary>
    private void ShoppingCartService_ShoppingCartCancelled(object sender, System.EventArgs e)
    {
        EmptyCart();
    }

    private void MiddlewareService_AdvertisementUpdate(object sender, System.EventArgs e)
    {
        // Only the poster list is reloaded; the poster on show stays until the next rotation step
        // reads the new list.
        Application.Current.Dispatcher.Invoke(() => LoadAdvertisements());
    }

    /// <summary>
    /// The dialog's view model gets a new item holding the same product, quantity and barcode
    /// rather than the service's own item object.
    /// </summary>
    private void ShoppingCartService_ConfirmRemoval(object sender, Service.ShoppingCart.ShoppingCartItem item)
    {
        App.Current.Services.GetService<RemoveProductConfirmationViewModel>().SelectedProduct = new Service.ShoppingCart.ShoppingCartItem
        {
            Product = item.Product,
            Quantity = item.Quantity,
            ScannedBarcode = item.ScannedBarcode
        };
        DialogWindowMessage message = new DialogWindowMessage
        {
            UserControlType = typeof(RemoveProductConfirmationControl)
        };
        // Sent on the "DisplayRemoveConfirm" token channel, so only recipients registered with
        // that token receive it, unlike RemoveProduct, which puts the same word in Notification on
        // the default channel.
        WeakReferenceMessenger.Default.Send(message, "DisplayRemoveConfirm");
    }

    /// <summary>
    /// Card read errors are shown only while the cart can be checked out. The enum member's name,
    /// from e.ToString(), serves as the language key, and the fixed English text is shown when that
    /// lookup returns null.
    /// </summary>
    private void ShoppingActivity_CardReadError(object sender, CardReadErrorTypes e)
    {
        if (shoppingCartService.CanCheckout())
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                DialogMessageViewModel vm = App.Current.Services.GetService<DialogMessageViewModel>();
                vm.DialogMessage = languageService.GetValue(e.ToString()) ?? "Unknown Card Read Error";
                // ReturnType is set to CheckoutControl on the dialog view model, next to the
                // message text.
                vm.ReturnType = typeof(CheckoutControl);

                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(DialogMessageControl),
                    DialogTimeout = new DialogTimeoutMessage
                    {
                        Timeout = 3000
                    }
                });
            });
        }
    }

    private void UpdateText(ChangeLanguageMessage msg)
    {
        GetText();
    }

    /// <summary>
    /// Runs on a timer thread. Application.Current is checked because it may be gone during
    /// shutdown, and errors from the next poster are logged here instead of leaving the timer
    /// callback.
    /// </summary>
    private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        if (DisplayPromos)
        {
            try
            {
                if (Application.Current != null)
                    Application.Current.Dispatcher.Invoke(() => StartNextAdvertisement());
            }
            catch (Exception exc)
            {
                logger.Error(exc, "An exception was thrown while attempting to display ads");
            }
        }
    }
    #region Public Helper Methods

    /// <summary>
    /// Shows the cart list in place of the posters, then reloads labels so the header switches to
    /// the cart prompts.
    /// </summary>
    public void ShowCart()
    {
        CartVisibility = Visibility.Visible;
        AdvertisementVisibility = Visibility.Collapsed;
        GetText();
    }

    /// <summary>
    /// Shows the posters in place of the cart list, then reloads labels so the header switches back
    /// to the welcome texts.
    /// </summary>
    public void HideCart()
    {
        CartVisibility = Visibility.Collapsed;
        AdvertisementVisibility = Visibility.Visible;
        GetText();
    }

    /// <summary>
    /// Rebuilds the screen from the cart service. With a cart that can be checked out, it stops the
    /// ad rotation, shows the cart, adds each cart line followed by its matching promotion line and
    /// recalculates the totals. Otherwise it hides the cart, reloads and shows posters, and resets
    /// the age-restriction PIN flag. Cart events, the add and remove commands, EmptyCart and Loaded
    /// all call it.
    /// </summary>
    public void DisplayProducts()
    {
        // Needs a non-null CartItems, which Loaded provides.
        CartItems.Clear();

        if (shoppingCartService.CanCheckout())
        {
            DisplayPromos = false;
            ShowCart();
            // A fresh collection goes through the setter, so views bound to CartItems switch to it
            // before the lines are added.
            CartItems = new ObservableCollection<CartItemViewModel>();
            foreach (ShoppingCartItem item in shoppingCartService.ShoppingCart)
            {
                CartItems.Add(new CartItemViewModel(item));

                if (shoppingCartService.ShoppingCartPromotions.Any())
                {
                    // Only the first promotion whose product code equals this line's product code
                    // is considered for the line.
                    ShoppingCartItem promo = shoppingCartService.ShoppingCartPromotions.Where(x => x.Product.Code == item.Product.Code).FirstOrDefault();
                    if (promo != null)
                    {
                        CartItemViewModel promoItem = new CartItemViewModel(promo);
                        if (!CartItems.Contains(promoItem))
                        {
                            // A promotion of any type other than ItemFamily is shown only when a
                            // line already in CartItems has a product listed in its
                            // PromotionProducts. For example, a promotion matched on code X that
                            // lists only Y and Z is skipped while no Y or Z line has been added
                            // yet. ItemFamily promotions skip this check.
                            if (promo.Promotion.PromotionTypeId != PromotionTypes.ItemFamily)
                            {
                                if (CartItems.Any(x => promo.Promotion.PromotionProducts.Any(y => y.ProductCode == x.Product.Code)))
                                {
                                    CartItems.Add(promoItem);
                                }
                            }
                            else
                            {
                                CartItems.Add(promoItem);
                            }
                        }
                    }

                }
            }
            // Totals are taken from the service only after the list is rebuilt, because
            // CalculateTotals checks CartItems.Any() before copying the amounts.
            CalculateTotals();
        }
        else
        {
            // DisplayPromos must be true before the first poster starts, so the timer ticks that
            // follow keep rotating.
            DisplayPromos = true;
            HideCart();
            // The list is loaded before StartNextAdvertisement, which reads advertisements and
            // would otherwise find it null on the first empty-cart display.
            LoadAdvertisements();
            StartNextAdvertisement();
            App.Current.Services.GetService<LogInViewModel>().isAgeRestrictionPinSuccess = false;
        }

    }

    /// <summary>
    /// Fills the product info view model from the service provider before sending the dialog
    /// message, so the dialog finds this item when it opens.
    /// </summary>
    private void ProductDisplayInfo(CartItemViewModel item)
    {
        App.Current.Services.GetService<ProductInfoViewModel>().SetProductInfo(item);

        DialogTimeoutMessage dtm = new DialogTimeoutMessage() { Name = "ProductInfo", Timeout = 30000 };

        DialogWindowMessage dwm = new DialogWindowMessage()
        {
            UserControlType = typeof(ProductInfoControl),
            DialogTimeout = dtm,
            Notification = "ShowProductInfo"
        };

        WeakReferenceMessenger.Default.Send(dwm);
    }

    /// <summary>
    /// Takes the current totals from the service. It shows the tiered discount row with its texts
    /// only when the tiered discount is positive, copies the five amounts when the list has lines,
    /// and always sets the grand total and CartTotals.
    /// </summary>
    private void CalculateTotals()
    {
        List<CartTotal> cartTotals = new List<CartTotal>();
        Totals = shoppingCartService.GetShoppingCartTotal();

        if (Totals.TieredDiscount > 0)
        {
            TieredDiscountHeight = new GridLength(0.05, GridUnitType.Star);

            IBillValidator billValidator = deviceService.GetDevice<IBillValidator>();
            // The cash wording is chosen only when the CREDITHANDLER_ALLOWCASHCHECKOUT setting is
            // true and the bill validator is not a MockBillValidator; a null device also fails the
            // is check, so it is treated like real hardware here.
            if (configuration.GetValue(SettingNames.CREDITHANDLER_ALLOWCASHCHECKOUT, false) && !(billValidator is MockBillValidator))
            {
                // The stored-value name is passed as the single format argument of the chosen
                // language string.
                TieredDiscountText = string.Format(languageService.GetValue("TIERED_DISCOUNT_CASH_MESSAGE"), creditHandlerService.GetStoredValueName());
            }
            else
            {
                TieredDiscountText = string.Format(languageService.GetValue("TIERED_DISCOUNT_MESSAGE"), creditHandlerService.GetStoredValueName());
            }

            TieredDiscountSaveText = languageService.GetValue("TIERED_DISCOUNT_SAVE_MESSAGE");
            TieredDiscountAmount = Totals.TieredDiscount;
        }
        else
        {
            TieredDiscountHeight = new GridLength(0, GridUnitType.Star);
            TieredDiscountText = string.Empty;
            TieredDiscountSaveText = string.Empty;
            TieredDiscountAmount = 0.0M;
        }

        // With an empty list the five amounts keep their previous values; only the grand total and
        // CartTotals are updated.
        if (CartItems.Any())
        {
            SubtotalAmount = totals.SubTotal;
            PromotionalDiscountAmount = totals.TotalDiscounts;
            TaxAmount = totals.TotalTaxes;
            DepositAmount = totals.TotalDeposits;
            FeeAmount = totals.TotalFees;
        }

        GrandTotalValue = totals.Total;
        CartTotals = cartTotals.ToArray();
    }

    /// <summary>
    /// Adds one more unit of the same product and scanned barcode through the service, then
    /// rebuilds the list and totals.
    /// </summary>
    private void AddProduct(CartItemViewModel item)
    {
        shoppingCartService.AddItem(item.Product, item.ScannedBarcode, 0);
        DisplayProducts();
    }

    /// <summary>
    /// A line with a quantity above one loses a unit straight away: quantity 3 becomes 2 with no
    /// prompt. A line with quantity 1 or less instead opens the removal confirmation dialog with a
    /// copy of the line.
    /// </summary>
    private void RemoveProduct(CartItemViewModel item)
    {
        if (item.Quantity > 1)
        {
            shoppingCartService.RemoveItem(item.Product, true);
            DisplayProducts();
        }
        else
        {
            App.Current.Services.GetService<RemoveProductConfirmationViewModel>().SelectedProduct = new Service.ShoppingCart.ShoppingCartItem
            {
                Product = item.Product,
                Quantity = item.Quantity,
                ScannedBarcode = item.ScannedBarcode
            };
            DialogWindowMessage message = new DialogWindowMessage
            {
                UserControlType = typeof(RemoveProductConfirmationControl),
                Notification = "DisplayRemoveConfirm"
            };

            WeakReferenceMessenger.Default.Send(message);
        }
    }

    /// <summary>
    /// Only opens the checkout dialog; payment handling is done by whatever responds to that
    /// message.
    /// </summary>
    private void CheckOut()
    {
        WeakReferenceMessenger.Default.Send(new DialogWindowMessage
        {
            UserControlType = typeof(CheckoutControl),
            Notification = "Checkout"
        });
    }

    /// <summary>
    /// Cancels the whole sale. It resets the PIN flag and asks for a snapshot, then builds the Sale
    /// from the cart before emptying it, because ToSaleItems and the total would otherwise reflect
    /// an empty cart. Next it sends the cancelled sale over UDP and opens the snapshot dialog;
    /// emptying the cart and redisplaying then brings the posters back.
    /// </summary>
    public void EmptyCart()
    {
        App.Current.Services.GetService<LogInViewModel>().isAgeRestrictionPinSuccess = false;
        WeakReferenceMessenger.Default.Send(new ShoppingCartCancelledMessage() { Notification = "TakeSnapShot" });

        ShowSnapshotViewModel snapVm = App.Current.Services.GetService<ShowSnapshotViewModel>();

        ShoppingCartTotal cartTotal = shoppingCartService.GetShoppingCartTotal();
        Sale sale = new Sale()
        {
            SaleItems = shoppingCartService.ToSaleItems(),
            GrandTotal = cartTotal.Total,
            TransactionDate = DateTime.Now
        };
        // The snapshot view model receives the cancelled sale before its dialog is requested
        // below.
        snapVm.CancelledSale = sale;
        SendCancelledSaleMessage(sale);

        WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
        {
            UserControlType = typeof(ShowSnapshotControl),
            DialogTimeout = new DialogTimeoutMessage { Name = "DisplaySnapShot", Timeout = 7000 },
            Notification = "TakeSnapshot"
        });

        shoppingCartService.EmptyCart();
        DisplayProducts();
    }

    /// <summary>
    /// Converts the sale into one SaleData marked Canceled and sends it as a one-element list over
    /// UDP. Each item keeps its quantity and name, and its price is formatted with the current
    /// culture's currency format, so 2.5 becomes "$2.50" under en-US.
    /// </summary>
    private void SendCancelledSaleMessage(Sale sale)
    {
        SaleData saleData = new SaleData
        {
            Canceled = true,
            Processed = DateTime.Now,
            Products = new List<ProductData>()
        };

        foreach (SaleItem saleItem in sale.SaleItems)
        {
            saleData.Products.Add(new ProductData
            {
                Count = saleItem.Quantity,
                Name = saleItem.ProductName,
                Price = saleItem.Price.ToString("c")
            });
        }

        udpMessageService.SendMessage(new List<SaleData>() { saleData });
    }

    /// <summary>
    /// Switches the main content to product search without changing the cart.
    /// </summary>
    private void ContinueShopping()
    {
        WeakReferenceMessenger.Default.Send(new SwitchCurrentContentViewMessage
        {
            UserControlType = typeof(ProductSearchControl),
            Notification = "SwitchCurrentViewContent"
        });
    }

    /// <summary>
    /// Stores the product and barcode for ReSendTheProduct, then opens the age restriction dialog
    /// through Dispatcher.Invoke, so the method can be called from any thread.
    /// </summary>
    public void AgeRestriction(Product product, string scannedBarcode)
    {
        ProductToSend = product;

        ScannedBarcodeToSend = scannedBarcode;

        Application.Current.Dispatcher.Invoke(() =>
        {

            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(AgeRestrictionsControl),
                DialogTimeout = new DialogTimeoutMessage
                {
                    Name = "AgeRestrictionsControl",
                    Timeout = 20000
                },
                Notification = "AgeRestrictionsControl"
            });

        });
    }

    /// <summary>
    /// Must follow AgeRestriction, which stores the two values this reads; it fetches the activity
    /// again from the session with true rather than using the cached field.
    /// </summary>
    public void ReSendTheProduct()
    {
        sessionService.GetActivity<IShoppingActivity>(true).AddItem(ProductToSend, ScannedBarcodeToSend);
    }
    /// <summary>
    /// Keeps home-screen posters whose window contains the current local time, with each missing
    /// date leaving that side open. A poster that started yesterday with no end date is kept, and
    /// one whose end date has passed is dropped; both comparisons are strict, so a start date equal
    /// to now is excluded.
    /// </summary>
    private void LoadAdvertisements()
    {
        advertisements = equipmentRepository.GetAdvertisements().Where(p => p.AdvertisementType == AdvertisementTypes.Poster && p.HomeScreen &&
                                                                    (p.StartDate == null || p.StartDate < DateTime.Now) &&
                                                                    (p.EndDate == null || p.EndDate > DateTime.Now)).ToList();
    }

    /// <summary>
    /// Shows one poster, or retries later. With three posters and the index at 3, the index wraps
    /// to 0, poster 0 is shown and the index becomes 1. With no posters, the list is reloaded and
    /// the timer is started, so a later tick tries again if DisplayPromos is still true.
    /// </summary>
    private void StartNextAdvertisement()
    {
        _advertisementContent.Children.Clear();
        if (advertisements.Any())
        {
            if (CurrentPromoIndex >= advertisements.Count())
            { CurrentPromoIndex = 0; }
            Advertisement currentAdvertisement = advertisements.ElementAtOrDefault(CurrentPromoIndex++);
            CreateAdvertisementButton(currentAdvertisement);
        }
        else
        {
            LoadAdvertisements();
            delayTimer.Start();
        }
    }

    /// <summary>
    /// Builds a clickable poster from the ad's image bytes inside a 3x3 grid, with columns weighted
    /// 1:2:1 and rows 4:1:1, then fades it in and out. Its storyboard's Completed handler starts
    /// the timer for the next poster. Any failure is logged and the timer is started anyway, so
    /// rotation moves on; the index has already advanced, so the failing poster is skipped until
    /// the list wraps around.
    /// </summary>
    private void CreateAdvertisementButton(Advertisement currentAdvertisement)
    {
        try
        {
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            // The bytes are copied into a separate stream, which must be rewound to the start
            // because the copy leaves its position at the end and decoding reads from the current
            // position.
            bmp.StreamSource = new MemoryStream();
            // OnLoad decodes the whole image at EndInit, so the bitmap does not depend on the
            // stream afterwards.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            using (MemoryStream stream = new MemoryStream(currentAdvertisement.DataFile.Data))
            {
                stream.CopyTo(bmp.StreamSource);
                bmp.StreamSource.Seek(0, SeekOrigin.Begin);
            }
            bmp.EndInit();
            // Freezing makes the bitmap read-only, which WPF allows to be shared across threads.
            bmp.Freeze();


            Style resourceStyleControl = App.Current.FindResource("MainMenuButton") as Style;
            Style resourceStyleText = App.Current.FindResource("AdvertisementButtonTextBlock") as Style;

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Button homeButton = new Button
            {
                Style = resourceStyleControl
            };

            // The command binds by path to the button's inherited DataContext, while the parameter
            // uses the ad's Id as a fixed Source.
            homeButton.SetBinding(ButtonBase.CommandProperty, new Binding("SelectPromoCommand"));
            homeButton.SetBinding(ButtonBase.CommandParameterProperty, new Binding() { Source = currentAdvertisement.Id });
            Image image = new Image()
            {
                Source = bmp,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(10)
            };
            // Without a title, the button is made transparent with no margin and the image fills
            // all three rows and columns.
            if (currentAdvertisement.ShowTitle == false)
            {
                homeButton.Margin = new Thickness(0, 0, 0, 0);
                homeButton.Background = System.Windows.Media.Brushes.Transparent;
                homeButton.BorderBrush = System.Windows.Media.Brushes.Transparent;
                Grid.SetRowSpan(image, 3);
                Grid.SetColumn(image, 0);
                Grid.SetColumnSpan(image, 3);
                grid.Children.Add(image);
            }
            else
            {

                // With a title, the image takes only the top row, the tallest at weight 4, across
                // all columns.
                Grid.SetColumn(image, 0);
                Grid.SetColumnSpan(image, 3);
                grid.Children.Add(image);

                TextBlock textBlock = new TextBlock() { Style = resourceStyleText, Padding = new Thickness(10) };
                textBlock.Text = currentAdvertisement.Title;
                Viewbox nameViewBox = new Viewbox()
                {
                    Stretch = System.Windows.Media.Stretch.Uniform,
                    StretchDirection = StretchDirection.DownOnly,
                    Child = textBlock
                };
                // With a start date, the title takes row 1 and a validity line goes in row 2;
                // without one, the title spans both lower rows.
                if (currentAdvertisement.StartDate != null)
                {
                    Grid.SetColumnSpan(nameViewBox, 3);
                    Grid.SetRow(nameViewBox, 1);
                    grid.Children.Add(nameViewBox);
                    textBlock = new TextBlock
                    {
                        Style = resourceStyleText,
                        Padding = new Thickness(10),
                    };
                    // With both dates, the validity text formats the start and end as the first
                    // and second arguments; with only a start, it appends the start date after the
                    // starting text. ToShortDateString follows the current culture.
                    if (currentAdvertisement.EndDate != null)
                    { textBlock.Text = string.Format(languageService.GetValue("OFFER_VALID_THROUGH"), currentAdvertisement.StartDate.Value.ToShortDateString(), currentAdvertisement.EndDate.Value.ToShortDateString()); }
                    else
                    { textBlock.Text = languageService.GetValue("OFFER_VALID_STARTING") + " " + currentAdvertisement.StartDate.Value.ToShortDateString(); }
                    nameViewBox = new Viewbox()
                    {
                        Stretch = System.Windows.Media.Stretch.Uniform,
                        StretchDirection = StretchDirection.DownOnly,
                        Child = textBlock
                    };
                    Grid.SetColumnSpan(nameViewBox, 3);
                    Grid.SetRow(nameViewBox, 2);
                    grid.Children.Add(nameViewBox);
                }
                else
                {
                    Grid.SetColumnSpan(nameViewBox, 3);
                    Grid.SetRowSpan(nameViewBox, 2);
                    Grid.SetRow(nameViewBox, 1);
                    grid.Children.Add(nameViewBox);
                }

            }

            homeButton.Content = grid;

            // Fades the button in over one second, then fades it out over one second starting at
            // ten seconds, so Completed fires about eleven seconds after the final Begin. The
            // three-second timer follows, which puts about fourteen seconds between posters.
            story = new Storyboard();
            var duration = TimeSpan.FromMilliseconds(1000);

            var inAnimation = new DoubleAnimation
            {
                From = 0.0,
                To = 1,
                Duration = new Duration(duration),
            };

            var outAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(duration),
            };
            outAnimation.BeginTime = TimeSpan.FromSeconds(10);

            Storyboard.SetTarget(inAnimation, homeButton);
            // Image.OpacityProperty is the UIElement opacity property, so it animates the whole
            // button.
            Storyboard.SetTargetProperty(inAnimation, new PropertyPath(Image.OpacityProperty));
            story.Children.Add(inAnimation);
            story.Begin(homeButton);

            Storyboard.SetTarget(outAnimation, homeButton);
            Storyboard.SetTargetProperty(outAnimation, new PropertyPath(Image.OpacityProperty));
            story.Children.Add(outAnimation);
            // Story_Completed detaches this handler itself, so each storyboard starts the timer
            // once.
            story.Completed += Story_Completed;
            story.Begin(homeButton);

            AdvertisementContent.Children.Add(homeButton);
        }
        catch (Exception exc)
        {
            logger.Error(exc, "An exception was thrown while attempting to load advertisement content");
            // The handler is detached from the storyboard that failed before the timer is started,
            // so the storyboard cannot start the timer a second time.
            if (story != null) { story.Completed -= Story_Completed; }
            delayTimer.Start();
        }
    }

    /// <summary>
    /// Detaches itself from the current storyboard, then starts the one-shot timer for the next
    /// poster.
    /// </summary>
    private void Story_Completed(object sender, EventArgs e)
    {
        story.Completed -= Story_Completed;
        delayTimer.Start();
    }

    /// <summary>
    /// Looks up the clicked poster by Id in the current list, where it may be gone and yield null
    /// after a reload. It hands the poster to the details view model and opens the details dialog.
    /// </summary>
    private void SelectAdvertisement(int promoID)
    {
        App.Current.Services.GetService<AdvertisementDetailsViewModel>().Promo = advertisements.Where(x => x.Id == promoID).FirstOrDefault();
        WeakReferenceMessenger.Default.Send(new DialogWindowMessage
        {
            UserControlType = typeof(AdvertisementDetailsControl),
            DialogTimeout = new DialogTimeoutMessage
            {
                Timeout = 20000,
                Name = "PromoDetails"
            },
            Notification = "DisplayPromo"
        });
    }

    #endregion
}
