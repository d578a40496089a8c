/*
 * Fills a dialog that lists every product from the equipment repository, with localized column
 * headers for barcode, name and price. Headers are read once in the constructor. The list is
 * rebuilt each time the view's load command runs, so reopening the dialog picks up repository
 * changes. The return command closes the dialog by sending a CloseDialog message on the shared
 * messenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Ui.Kiosk
{

    public class ProductListViewModel : ObservableObject
    {
        private string price;
        private string name;
        private string barcode;
        private string productPriceText;
        private string productNameText;
        private string productBarcodeText;

        /// <summary>
        /// Created once in the constructor and afterwards only cleared and refilled, so a view
        /// bound to it keeps the same collection instance across loads.
        /// </summary>
        private ObservableCollection<Product> productList;

        ILanguageService languageService;
        IEquipmentRepository equipmentRepository;
        ICreditHandlerService creditHandlerService;

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand ReturnWelcome { get; private set; }
        public ICommand RetryCommand { get; private set; }

        public string Price
        {
            get => price;
            set
            {
                price = value;
                OnPropertyChanged("Price");
            }
        }
        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        public string Barcode
        {
            get => barcode;
            set
            {
                barcode = value;
                OnPropertyChanged("Barcode");
            }
        }
        public string ProductPriceText 
        {
            get=> productPriceText;
            set
            {
                productPriceText = value;
                OnPropertyChanged("ProductPriceText");
            }
        }
        public string ProductNameText
        {
            get => productNameText;
            set
            {
                productNameText = value;
                OnPropertyChanged("ProductNameText");
            }
        }
        public string ProductBarcodeText
        {
            get => productBarcodeText;
            set
            {
                productBarcodeText = value;
                OnPropertyChanged("ProductBarcodeText");
            }
        }

        public ObservableCollection<Product> ProductList
        {
            get => productList;

            set
            {
                productList = value;
                OnPropertyChanged("ProductList");
            }
        }
        public System.Type NextMenu { get; set; }

        public ProductListViewModel(ILanguageService languageService, IEquipmentRepository equipmentRepository, ICreditHandlerService creditHandlerService)
        {

            this.languageService = languageService;
            this.equipmentRepository = equipmentRepository;
            this.creditHandlerService= creditHandlerService;
            this.ViewLoadedCommand = new RelayCommand(Loaded);
            this.ViewUnloadedCommand = new RelayCommand(Unloaded);
            this.ReturnWelcome = new RelayCommand(Exit);

            ProductList = new ObservableCollection<Product>();
            LanguageLoad();
        }

        private void Unloaded()
        {
        }

        /// <summary>
        /// Called only from the constructor, so the headers reflect the language in effect when
        /// this view model was created, not when the view loads.
        /// </summary>
        private void LanguageLoad()
        {
            ProductBarcodeText = languageService.GetValue("BARCODE");
            ProductNameText = languageService.GetValue("NAME");
            ProductPriceText = languageService.GetValue("PRICE");
        }

        private void Loaded()
        {
            DisplayTransactions();
        }
        private void DisplayTransactions()
        {
            // Clearing first stops the list from gaining a full copy of the catalogue on every
            // load. Each entry is a new Product holding only Name, Price and Barcodes, with every
            // other property left at its default. The list therefore holds display copies rather
            // than the repository's objects.
            ProductList.Clear();
            foreach(Product n in equipmentRepository.GetProducts())
            {
                ProductList.Add(new Product
                {
                    Name = n.Name,
                    Price = n.Price,
                    Barcodes = n.Barcodes
                });
             
            }
        }
        /// <summary>
        /// Sends the close notification with a null control type, the same message the product info
        /// dialog sends when it closes.
        /// </summary>
        private void Exit()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = null, Notification = "CloseDialog" });
        }
    }
}
