/*
 * Backs a kiosk screen where the customer types a product name on the on-screen keyboard and taps
 * a matching result to add it to the shopping session. Keyboard input arrives as messenger
 * messages and is written into ProductSearchTextEntry by reflection. Every change to that property
 * reruns the search, which rebuilds DisplayButtonList with one styled button per name match. The
 * product catalog is filled only by InitProducts, which the middleware product-update event
 * triggers. ViewLoaded registers the message handlers and picks the button style, and ViewUnloaded
 * removes the registrations and clears the results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using Service.Middleware;
using Service.Session;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using StackPanel = System.Windows.Controls.StackPanel;
using Style = System.Windows.Style;

namespace Ui.Kiosk
{
    /// <summary>
    /// Product search view model.
    /// </summary>
    public class ProductSearchViewModel : ObservableObject
    {
        private readonly ISessionService sessionService;
        private readonly IMiddlewareService middlewareService;
        /// <summary>
        /// Fetched from the session on each product selection; only the most recent one is kept.
        /// </summary>
        private IShoppingActivity shoppingActivity;
        private StackPanel productButton;
        private string productSearchTextEntry;
        private readonly ILanguageService languageService;
        private readonly IEquipmentRepository equipmentRepository;
        /// <summary>
        /// Full catalog from the equipment repository; InitProducts replaces it with a new
        /// collection, so it stays empty until a product update arrives or InitProducts is called.
        /// </summary>
        private ObservableCollection<Product> ProductsList;
        /// <summary>
        /// Rebuilt on every search of two or more characters and holds the products whose names
        /// contain the search text.
        /// </summary>
        private ObservableCollection<Product> FilterProductsList;
        private int NumberOfProductsToDisplay = 2;
        private Visibility leftArrowVisibility;
        private Visibility rightArrowVisibility;
        private Visibility indexVisibility;
        private Dictionary<Button, Product> FirstButtonList;
        private string _cancelText;
        private string startTypingText;
        private string indexOfResults;
        private string productName;
        private string productPrice;
        /// <summary>
        /// Public instance properties of this type, cached once in the constructor so
        /// TextBoxNameUpdate can match keyboard target names without repeated reflection.
        /// </summary>
        private PropertyInfo[] propertyInfos;
        private string clearText;
        private string closeText;
        private string productHeaderText;
        private ObservableCollection<Button> firstButtonListAll;
        private ObservableCollection<Button> displayButtonList;
        private IConfigurationService configuration;
        private bool isAgeRestrictionOn;
        /// <summary>
        /// Chosen in ViewLoaded from the screen orientation and applied to every result button; it
        /// is null until the view first loads.
        /// </summary>
        private Style productButtonStyle;

        /// <summary>
        /// Return to Welcome command.
        /// </summary>
        public ICommand ReturnWelcome { get; private set; }

        /// <summary>
        /// Choose this Product command.
        /// </summary>
        public ICommand SelectProductCommand { get; }

        /// <summary>
        /// View loaded command.
        /// </summary>
        public ICommand ViewLoadedCommand { get; private set; }

        /// <summary>
        /// View unloaded command.
        /// </summary>
        public ICommand ViewUnloadedCommand { get; private set; }

        /// <summary>
        /// Clear Product Search entry command.
        /// </summary>
        public ICommand ClearSearchEntry { get; private set; }

        /// <summary>
        /// Left Arrow to view previous Products
        /// </summary>
        public ICommand ButtonLeft_Click { get; private set; }

        /// <summary>
        /// Right Arrow button to view next Products.
        /// </summary>
        public ICommand ButtonRight_Click { get; private set; }

        public StackPanel ProductButton
        {
            get => productButton;

            set
            {
                productButton = value;
                OnPropertyChanged(nameof(ProductButton));
            }
        }//end ProductButton

        public string ProductSearchTextEntry
        {
            get => productSearchTextEntry;

            set
            {
                // Only a real change raises the notification and reruns EnterSearch, so writing
                // the same text again does not rebuild the buttons.
                if (value != productSearchTextEntry)
                {
                    productSearchTextEntry = value;
                    OnPropertyChanged(nameof(ProductSearchTextEntry));
                    EnterSearch();
                }
            }
        }//end ProductSearchTextEntry

        public Visibility LeftArrowVisibility
        {
            get => leftArrowVisibility;

            set
            {
                leftArrowVisibility = value;
                OnPropertyChanged(nameof(LeftArrowVisibility));
            }
        }//end LeftArrowVisibility

        public Visibility RightArrowVisibility
        {
            get => rightArrowVisibility;

            set
            {
                rightArrowVisibility = value;
                OnPropertyChanged(nameof(RightArrowVisibility));
            }
        }//end RightArrowVisibility

        public Visibility IndexVisibility
        {
            get => indexVisibility;

            set
            {
                indexVisibility = value;
                OnPropertyChanged(nameof(IndexVisibility));
            }
        }//end IndexVisibility

        public string CancelText
        {
            get => _cancelText;

            set
            {
                _cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }//end CancelText

        public string StartTypingText
        {
            get => startTypingText;

            set
            {
                startTypingText = value;
                OnPropertyChanged(nameof(StartTypingText));
            }
        }//end StartTypingText

        public string IndexOfResults
        {
            get => indexOfResults;

            set
            {
                indexOfResults = value;
                OnPropertyChanged(nameof(IndexOfResults));
            }
        }//end IndexOfResults

        public string ProductName
        {
            get => productName;

            set
            {
                productName = value;
                OnPropertyChanged(nameof(ProductName));
            }
        }//end ProductName

        public string ProductPrice
        {
            get => productPrice;

            set
            {
                productPrice = value;
                OnPropertyChanged(nameof(ProductPrice));
            }
        }//end ProductPrice

        public string ClearText
        {
            get => clearText;

            set
            {
                clearText = value;
                OnPropertyChanged(nameof(ClearText));
            }
        }//end ClearText

        public string CloseText
        {
            get => closeText;

            set
            {
                closeText = value;
                OnPropertyChanged(nameof(CloseText));
            }
        }//end CloseText

        public string ProductHeaderText
        {
            get => productHeaderText;

            set
            {
                productHeaderText = value;
                OnPropertyChanged(nameof(ProductHeaderText));
            }
        }//end ProductHeaderText


        /// <summary>
        /// Created empty in the constructor and then shared with DisplayButtonList through
        /// DisplayOldList, so both properties refer to one collection and clearing either clears
        /// the other.
        /// </summary>
        public ObservableCollection<Button> FirstButtonListAll
        {
            get => firstButtonListAll;

            set
            {
                firstButtonListAll = value;
                OnPropertyChanged(nameof(FirstButtonListAll));
            }
        }//end FirstButtonListAll

        /// <summary>
        /// Holds the result buttons; EnterSearch clears and refills it in place rather than
        /// replacing it.
        /// </summary>
        public ObservableCollection<Button> DisplayButtonList
        {
            get => displayButtonList;

            set
            {
                displayButtonList = value;
                OnPropertyChanged(nameof(DisplayButtonList));
            }
        }//end DisplayButtonList


        /// <summary>
        /// Name of the property the keyboard is typing into, taken from the last keyboard message
        /// and then corrected to the property's exact casing.
        /// </summary>
        private string SelectedTextBox = string.Empty;
        private string SelectedTextBoxText = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public ProductSearchViewModel(ISessionService sessionService, IEquipmentRepository equipmentRepository, IMiddlewareService middlewareService,
            ILanguageService languageService, IConfigurationService configuration)
        {
            this.sessionService = sessionService;
            this.middlewareService = middlewareService;
            this.languageService = languageService;
            this.equipmentRepository = equipmentRepository;
            this.configuration = configuration;
            ProductsList = new ObservableCollection<Product>();
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            ReturnWelcome = new RelayCommand(Exit);
            ClearSearchEntry = new RelayCommand(ClearEntry);
            FirstButtonListAll = new ObservableCollection<Button>();
            // Any product change reported by the middleware reloads the catalog; the visible
            // result buttons are not rebuilt until the search text changes.
            middlewareService.ProductUpdate += MiddlewareService_ProductUpdate;
            LeftArrowVisibility = Visibility.Hidden;
            RightArrowVisibility = Visibility.Hidden;
            IndexVisibility = Visibility.Hidden;
            // Cached for TextBoxNameUpdate, which compares keyboard target names against these
            // property names.
            propertyInfos = typeof(ProductSearchViewModel).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            isAgeRestrictionOn = configuration.GetValue(SettingNames.AGERESTRICTION_PIN_OVERRIDE, true);
            if ((SystemParameters.WorkArea.Width < 1080) || (SystemParameters.WorkArea.Height < 1080))
                NumberOfProductsToDisplay = 1;
            // Makes DisplayButtonList the same instance as FirstButtonListAll, so it is non-null
            // before EnterSearch or ViewUnloaded call Clear on it.
            DisplayOldList();
        }//end Constructor

        private void ViewLoaded()
        {
            // The backing field starts null, so the first load counts as a change and runs
            // EnterSearch, which clears the results because the length is 0; on later loads it
            // wipes any leftover search text.
            ProductSearchTextEntry = string.Empty;
            // Keyboard input reaches this view model only through this message, and only while the
            // view is loaded.
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
            {
                KeyboardMessage(m);
            });
            WeakReferenceMessenger.Default.Register<ChangeLanguageMessage>(this, (r, m) => { UpdateText(m); });
            // Presets the message the keyboard view model uses when it opens: it targets
            // ProductSearchTextEntry with the default input scope and capitalizes the first
            // letter. The TextBoxName matches the property name so KeyboardMessage can route typed
            // text back here.
            KeyboardViewModel kbvm = App.Current.Services.GetService<KeyboardViewModel>();
            kbvm.KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage();
            kbvm.KeyboardWindowMessageForOpeningKeyboard.InputScope = "Default";
            kbvm.KeyboardWindowMessageForOpeningKeyboard.TextBoxName = "ProductSearchTextEntry";
            kbvm.KeyboardWindowMessageForOpeningKeyboard.MakeInitialCapital = true;

            // A work area narrower than it is tall gets the "ProductButton" style, while landscape
            // or square screens get "ProductButtonRectangle"; for example, a 1080 by 1920 work
            // area picks "ProductButton".
            if (SystemParameters.WorkArea.Width < SystemParameters.WorkArea.Height)
                productButtonStyle = Application.Current.FindResource("ProductButton") as Style;
            else
                productButtonStyle = Application.Current.FindResource("ProductButtonRectangle") as Style;
            GetText();
        }//end ViewLoaded

        private void ViewUnloaded()
        {
            // Unregistering both message types stops keyboard and language messages from reaching
            // a view that is no longer shown. The Clear below also empties FirstButtonListAll,
            // since both properties hold one collection.
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
            WeakReferenceMessenger.Default.Unregister<ChangeLanguageMessage>(this);
            DisplayButtonList.Clear();
        }//end ViewUnloaded

        /// <summary>
        /// The message content is not used; every text is reloaded from the language service.
        /// </summary>
        private void UpdateText(ChangeLanguageMessage msg)
        {
            GetText();
        }//end UpdateText

        /// <summary>
        /// Loads the localized texts of the view.
        /// </summary>
        private void GetText()
        {
            // Sets the shared header above the view to the search prompt and blanks the lower
            // header line.
            WeakReferenceMessenger.Default.Send<WelcomeSectionMessage>(new WelcomeSectionMessage()
            {
                HeaderOnTheTop = languageService.GetValue("PRODUCT_SEARCH_BELOW"),
                HeaderOnTheBottom = ""
            });
            CancelText = languageService.GetValue("CANCEL");
            ClearText = languageService.GetValue("CLEAR");
            ProductHeaderText = languageService.GetValue("SEARCH");
            StartTypingText = languageService.GetValue("START_TYPING");
            CloseText = languageService.GetValue("CLOSE_TEXT");
        }//end GetText

        private void Exit()
        {
            // Shows the hot buttons again and switches the content area to the shopping cart
            // without changing the cart.
            WeakReferenceMessenger.Default.Send<HotButtonsVisible>(new HotButtonsVisible { Visible = true, Notification = "HotButtonsVisible" });
            WeakReferenceMessenger.Default.Send<SwitchCurrentContentViewMessage>(new SwitchCurrentContentViewMessage { UserControlType = typeof(ShoppingCartControl), Notification = "SwitchCurrentViewContent" });
        }//end Exit

        private void MiddlewareService_ProductUpdate(object sender, EventArgs e)
        {
            InitProducts();
        }//end MiddlewareService_ProductUpdate

        /// <summary>
        /// Initialize Products
        /// </summary>
        public void InitProducts()
        {
            // Clearing first also empties the old collection for anyone still holding it, before
            // the reference is replaced with a fresh one from the repository.
            ProductsList.Clear();
            ProductsList = new ObservableCollection<Product>(equipmentRepository.GetProducts());
            FirstButtonList = new Dictionary<Button, Product>();
        }//end InitProducts

        private void EnterSearch()
        {
            // A search needs at least two characters; a one-letter or empty entry only clears the
            // results. For example, "co" matches both "Coffee" and "Hot Cocoa", because the name
            // and the entry are both lowercased before Contains.
            if (ProductSearchTextEntry.Length > 1)
            {
                DisplayButtonList.Clear();
                FilterProductsList = new ObservableCollection<Product>();
                foreach (Product product in ProductsList)
                {
                    if (product.Name.ToLower().Contains(ProductSearchTextEntry.ToLower()))
                        FilterProductsList.Add(product);
                }//end foreach
                foreach (Product product in FilterProductsList)
                {
                    // The button shows the name upper-cased and trimmed. The price is formatted as
                    // currency in the current culture and stored in Uid; for example, 2.5 becomes
                    // "$2.50" under en-US.
                    Button button = new Button
                    {
                        Content = product.Name.ToUpper().Trim(),
                        Uid = product.Price.ToString("c").Trim(),
                        Style = productButtonStyle
                    };
                    // Each lambda captures its own product, because C# 5 and later give foreach a
                    // fresh loop variable per iteration, so every button adds the product it
                    // shows.
                    button.Click += (s, args) => { SelectProduct(product); };
                    DisplayButtonList.Add(button);
                }//end foreach
            }
            else
            {
                DisplayButtonList.Clear();
            }//end if-else
        }//end EnterSearch

        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            SelectedTextBox = m.TextBoxName;
            // Must run before the reflection lookup below, which matches property names
            // case-sensitively.
            TextBoxNameUpdate();
            // While the keyboard is closed, only the target name is updated and no text is
            // written.
            if (m.isKeyboardOpen)
            {
                SelectedTextBoxText = m.AllUserEntry;
                // Writes the typed text into the property named by the message; the
                // null-conditional skips names that have no matching public property. The target
                // object is the instance returned by the service container. When the target is
                // ProductSearchTextEntry, the write reruns the search through its setter.
                typeof(ProductSearchViewModel).GetProperty(SelectedTextBox)?.SetValue(App.Current.Services.GetService<ProductSearchViewModel>(), SelectedTextBoxText);
            }//end if
        }//end KeyboardMessage

        private void ClearEntry()
        {
            // Needs ProductSearchTextEntry to be non-null, which ViewLoaded ensures; nothing
            // happens when the entry is already empty.
            if (ProductSearchTextEntry.Length > 0)
            {
                ProductSearchTextEntry = string.Empty;
                // Resets the keyboard with an empty entry aimed at this property, so the next
                // keystroke starts from nothing. This view model's own KeyboardMessage handler
                // receives the message too and writes the empty text back through the property.
                WeakReferenceMessenger.Default.Send<KeyboardWindowMessage>(new KeyboardWindowMessage()
                {
                    AllUserEntry = string.Empty,
                    InputScope = "Default",
                    TextBoxName = nameof(ProductSearchTextEntry),
                    LetterEntry = string.Empty,
                    EntryLength = 0,
                    CurrentIndex = 0,
                    NextIndex = 0,
                    isKeyboardOpen = true
                });
                // Blanks the keyboard view model's accumulated entry as well, so it matches the
                // message just sent.
                App.Current.Services.GetService<KeyboardViewModel>().UserEntry = string.Empty;
            }
        }//end ClearEntry

        private void TextBoxNameUpdate()
        {
            foreach (PropertyInfo property in propertyInfos)
            {
                // Compares case-insensitively against every cached property, so
                // "productsearchtextentry" becomes "ProductSearchTextEntry". With no match, the
                // name stays as received and the later GetProperty lookup returns null.
                if (SelectedTextBox.ToUpper() == property.Name.ToUpper())
                    SelectedTextBox = property.Name;
            }//end foreach
        }//end TextBoxNameUpdate

        /// <summary>
        /// Points DisplayButtonList at FirstButtonListAll rather than copying its contents.
        /// </summary>
        public void DisplayOldList() { DisplayButtonList = FirstButtonListAll; }

        private void SelectProduct(Product product)
        {
            shoppingActivity = sessionService.GetActivity<IShoppingActivity>(true);
            // The product is added before any age check below, so it is in the cart whichever
            // branch runs.
            shoppingActivity.AddItem(product, null);
            WeakReferenceMessenger.Default.Send<HotButtonsVisible>(new HotButtonsVisible
            { Visible = true, Notification = "HotButtonsVisible" });
            // The PIN result is read from the login view model in the service container.
            bool isAgeRestrictionPinSuccess = App.Current.Services.GetService<LogInViewModel>().isAgeRestrictionPinSuccess;
            // With category "None", the view goes straight to the cart. Otherwise the cart is
            // shown only when AGERESTRICTION_PIN_OVERRIDE reads false and the PIN succeeded. With
            // the override on, or a failed PIN, this method sends no view switch.
            if (configuration.GetValue(SettingNames.AGERESTRICTION_CATEGORY) == "None")
            {
                WeakReferenceMessenger.Default.Send<SwitchCurrentContentViewMessage>(
                        new SwitchCurrentContentViewMessage
                        {
                            UserControlType = typeof(ShoppingCartControl),
                            Notification = "SwitchCurrentViewContent"
                        });
            }
            else
            {
                // Inside this else the category is already not "None", so this test reduces to the
                // override setting, read with true as the fallback argument, being false.
                if (!((configuration.GetValue(SettingNames.AGERESTRICTION_CATEGORY) != "None") && (configuration.GetValue(SettingNames.AGERESTRICTION_PIN_OVERRIDE, true))))
                {
                    if (isAgeRestrictionPinSuccess)
                    {
                        if ((((configuration.GetValue(SettingNames.AGERESTRICTION_CATEGORY) != "None") && (!configuration.GetValue(SettingNames.AGERESTRICTION_PIN_OVERRIDE, true))) && isAgeRestrictionPinSuccess))
                        {
                            WeakReferenceMessenger.Default.Send<SwitchCurrentContentViewMessage>(new SwitchCurrentContentViewMessage { UserControlType = typeof(ShoppingCartControl), Notification = "SwitchCurrentViewContent" });
                        }
                        else
                        {
                            WeakReferenceMessenger.Default.Send<SwitchCurrentContentViewMessage>(new SwitchCurrentContentViewMessage
                            {
                                UserControlType = typeof(ShoppingCartControl),
                                Notification = "SwitchCurrentViewContent"
                            });
                        }
                    }
                }
            }
        }//end SelectProduct
    }//end ProductSearchViewModel
}//end namespace
