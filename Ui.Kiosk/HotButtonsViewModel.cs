/*
 * Shows quick-select buttons on a kiosk screen for the products that have a hot-button value, and
 * adds the tapped product to the shopping activity. The constructor loads the products from the
 * equipment repository and builds one styled WPF button per product into a bound collection. While
 * the view is loaded, each product update from the middleware rebuilds the list and the buttons.
 * When the loaded view has no hot products, a message is broadcast so other parts of the UI can
 * hide the hot-button area.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Service.ShoppingCart;
using Service.Session;
using Service.Middleware;
using System.Windows.Media.Effects;

namespace Ui.Kiosk
{
    public class HotButtonsViewModel : ObservableObject
    {
        private string productName;
        private ObservableCollection<Button> hotProductsList;
        private int numberOfColumns;
        private Visibility leftArrowVisibility;
        private Visibility rightArrowVisibility;

        private readonly ISessionService sessionService;
        private readonly IMiddlewareService middlewareService;
        private readonly IEquipmentRepository equipmentRepository;
        private IShoppingActivity shoppingActivity;
        private ObservableCollection<Product> ProductsList;

        public ICommand ViewLoadedCommand { get; private set; }

        public ICommand ViewUnloadedCommand { get; private set; }

        public ICommand ButtonLeft_Click { get; private set; }
        public ICommand ButtonRight_Click { get; private set; }
        public string ProductName
        {
            get { return productName; }
            set
            {
                productName = value;
                OnPropertyChanged("ProductName");
            }
        }

        public ObservableCollection<Button> HotProductsList
        {
            get { return hotProductsList; }
            set
            {
                hotProductsList = value;
                OnPropertyChanged("HotProductsList");
            }
        }

        public int NumberOfColumns
        {
            get { return numberOfColumns; }
            set
            {
                numberOfColumns = value;
                OnPropertyChanged("NumberOfColumns");
            }
        }

        public Visibility LeftArrowVisibility
        {
            get { return leftArrowVisibility; }
            set
            {
                leftArrowVisibility = value;
                OnPropertyChanged("LeftArrowVisibility");
            }
        }

        public Visibility RightArrowVisibility
        {
            get { return rightArrowVisibility; }
            set
            {
                rightArrowVisibility = value;
                OnPropertyChanged("RightArrowVisibility");
            }
        }

        /// <summary>
        /// Builds the buttons straight away, so the bound collection is filled before the view's
        /// Loaded command runs.
        /// </summary>
        public HotButtonsViewModel(IEquipmentRepository equipmentRepository, ISessionService sessionService, IMiddlewareService middlewareService)
        {
            this.sessionService = sessionService;
            this.middlewareService = middlewareService;
            this.equipmentRepository = equipmentRepository;
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            HotProductsList = new ObservableCollection<Button>();
            InitProducts();
        }

        /// <summary>
        /// The handler is removed before it is added, so a view that raises Loaded more than once
        /// still has only one subscription and rebuilds once per update.
        /// </summary>
        private void Loaded()
        {
            middlewareService.ProductUpdate -= MiddlewareService_ProductUpdate;
            middlewareService.ProductUpdate += MiddlewareService_ProductUpdate;
            // Only the empty case sends a message, carrying Visible = false; nothing here sends a
            // message with Visible = true.
            if (ProductsList.Count == 0)
            {
                WeakReferenceMessenger.Default.Send(new HotButtonsVisible { Visible = false, Notification = nameof(HotButtonsVisible) });
            }
        }

        /// <summary>
        /// Detaching the handler here stops updates from rebuilding buttons for a view that is no
        /// longer shown.
        /// </summary>
        private void Unloaded()
        {
            middlewareService.ProductUpdate -= MiddlewareService_ProductUpdate;
        }

        private void MiddlewareService_ProductUpdate(object sender, System.EventArgs e)
        {
            InitProducts();
        }

        private void InitProducts()
        {
            // A null HotButton counts as empty, so only products with a non-empty value get a
            // button; a value of " " is not empty and still qualifies. The field is replaced with
            // a new collection on each call rather than edited in place.
            ProductsList = new ObservableCollection<Product>(equipmentRepository.GetProducts().Where(x => (x.HotButton ?? string.Empty) != string.Empty));
            CreateButtons();
        }

        private void CreateButtons()
        {
            // Invoke runs synchronously on the application's dispatcher, so the WPF buttons and
            // the bound collection are changed on the UI thread even when a product update is
            // raised on another thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Clearing first makes each rebuild replace the old buttons instead of adding
                // duplicates.
                HotProductsList.Clear();
                Style style = Application.Current.FindResource("HotButton") as Style;
                foreach (Product product in ProductsList)
                {
                    Button button = new Button
                    {
                        Content = product.Name.ToUpper().Trim(),
                        Style = style,
                        Margin = new Thickness(5),
                    };

                    // Each handler captures its own loop product, so a product named " Cola" shows
                    // as "COLA" and adds that product when tapped.
                    button.Click += (s, args) => SelectProduct(product);
                    HotProductsList.Add(button);
                }
            }));
        }
        
        private void SelectProduct(Product product)
        {
            // The activity is fetched again on every tap rather than reused, and the item is added
            // with null as its second argument.
            shoppingActivity = sessionService.GetActivity<IShoppingActivity>(true);
            shoppingActivity.AddItem(product, null);
        }
    }
}
