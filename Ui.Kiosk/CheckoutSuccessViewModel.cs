/*
 * Drives the screen a WPF kiosk shows after a successful checkout. Once a finished sale is handed
 * in, it fills the localized labels, a status message, and the item rows and totals shown on
 * screen, and decides whether a receipt can be printed. The Loaded and Unloaded view commands
 * bracket each display, so SetTransaction must run before the view loads, and the sale is dropped
 * again when it unloads. While loaded it listens for dialog timeouts on the shared
 * WeakReferenceMessenger, and its buttons answer by sending DialogWindowMessage notifications on
 * that messenger. Printing builds a separate receipt Grid from the same sale data and sends it to
 * the default Windows print queue.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.CreditHandler.Helpers;
using Service.Language;
using Service.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Ui.Kiosk
{
    /// <summary>
    /// Bindable state for the screen. The services come in through the constructor and the sale
    /// through SetTransaction or the Transaction property.
    /// </summary>
    public class CheckoutSuccessViewModel : ObservableObject
    {
        /// <summary>
        /// NLog logger shared by all instances. The print and sound paths use it, and both log
        /// their exceptions and swallow them.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private string kioskName;
        private string _transactionID;
        private string _currentDateTime;
        private StackPanel _row2Content;
        private StackPanel _row3Content;
        private Visibility printReceiptVisibility;
        private CartTotal[] _cartTotals;
        private decimal? _grandTotalValue;
        private string checkoutSuccessMessage;
        private string noText;
        private string noExitText;
        private string _yesText;
        private string _emailText;
        private string _sendSMSText;
        private string _receiptText;
        private string _descriptionText;
        private string _qtyText;
        private string _priceText;
        private string _totalText;
        private string _printText;
        private string _property;

        private ICreditHandlerService creditHandlerService;
        private ISessionService sessionService;
        private ILanguageService languageService;
        private IConfigurationService configurationService;

        /// <summary>
        /// The default print queue, captured in ViewLoaded only when a printer type is configured.
        /// Print does nothing while it is null.
        /// </summary>
        private PrintQueue sourcePrintQueue;

        public ICommand NoCommand { get; private set; }
        public ICommand EmailCommand { get; private set; }
        public ICommand SMSCommand { get; private set; }
        public ICommand PrintCommand { get; set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        /// <summary>
        /// Every setter here raises PropertyChanged even when the new value equals the old one, so
        /// bindings refresh on each assignment.
        /// </summary>
        public string KioskName { get => kioskName; set { kioskName = value; OnPropertyChanged("KioskName"); } }
        public string TransactionID { get => _transactionID; set { _transactionID = value; OnPropertyChanged("TransactionID"); } }
        public string CurrentDateTime { get => _currentDateTime; set { _currentDateTime = value; OnPropertyChanged("CurrentDateTime"); } }
        public StackPanel Row2Content { get => _row2Content; set { _row2Content = value; OnPropertyChanged("Row2Content"); } }
        public StackPanel Row3Content { get => _row3Content; set { _row3Content = value; OnPropertyChanged("Row3Content"); } }
        public Visibility PrintReceiptVisibility { get => printReceiptVisibility; set { printReceiptVisibility = value; OnPropertyChanged("PrintReceiptVisibility"); } }
        public CartTotal[] CartTotals { get => _cartTotals; set { _cartTotals = value; OnPropertyChanged("CartTotals"); } }
        public decimal? GrandTotalValue { get => _grandTotalValue; set { _grandTotalValue = value; OnPropertyChanged("GrandTotalValue"); } }
        public string CheckoutSuccessMessage { get => checkoutSuccessMessage; set { checkoutSuccessMessage = value; OnPropertyChanged("CheckoutSuccessMessage"); } }
        /// <summary>
        /// Must be set before the view loads, because ViewLoaded and the receipt builders
        /// dereference it directly. ViewUnloaded sets it back to null.
        /// </summary>
        public TransactionData Transaction { get; set; }
        public string NoText { get => noText; set { noText = value; OnPropertyChanged("NoText"); } }
        public string NoExitText { get => noExitText; set { noExitText = value; OnPropertyChanged("NoExitText"); } }
        public string YesText { get => _yesText; set { _yesText = value; OnPropertyChanged("YesText"); } }
        public string EmailText { get => _emailText; set { _emailText = value; OnPropertyChanged("EmailText"); } }
        public string SendSMSText { get => _sendSMSText; set { _sendSMSText = value; OnPropertyChanged("SendSMSText"); } }
        public string ReceiptText { get => _receiptText; set { _receiptText = value; OnPropertyChanged("ReceiptText"); } }
        public string DescriptionText { get => _descriptionText; set { _descriptionText = value; OnPropertyChanged("DescriptionText"); } }
        public string QTYText { get => _qtyText; set { _qtyText = value; OnPropertyChanged("QTYText"); } }
        public string PriceText { get => _priceText; set { _priceText = value; OnPropertyChanged("PriceText"); } }
        public string TotalText { get => _totalText; set { _totalText = value; OnPropertyChanged("TotalText"); } }
        public string PrintText { get => _printText; set { _printText = value; OnPropertyChanged("PrintText"); } }
        public string Property { get => _property; set { _property = value; OnPropertyChanged(nameof(Property)); } }
        /// <summary>
        /// Each RelayCommand wraps a parameterless method with no CanExecute test, so all of these
        /// commands stay enabled.
        /// </summary>
        public CheckoutSuccessViewModel(ISessionService sessionService, ICreditHandlerService creditHandler, ILanguageService languageService, IConfigurationService configurationService)
        {
            this.creditHandlerService = creditHandler;
            this.sessionService = sessionService;
            this.languageService = languageService;
            this.configurationService = configurationService;

            NoCommand = new RelayCommand(No);

            EmailCommand = new RelayCommand(Email);

            SMSCommand = new RelayCommand(SMS);

            PrintCommand = new RelayCommand(Print);

            ViewLoadedCommand = new RelayCommand(ViewLoaded);

            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        /// <summary>
        /// Clears the per-sale state and stops listening for dialog timeouts.
        /// WeakReferenceMessenger throws if the same recipient registers twice for one message
        /// type, so this Unregister must run before the next ViewLoaded registers again.
        /// </summary>
        private void ViewUnloaded()
        {
            Transaction = null;
            CurrentDateTime = string.Empty;
            TransactionID = string.Empty;
            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
        }
        /// <summary>
        /// Runs each time the view loads and assumes Transaction is set. It fills the header text,
        /// picks the success message, decides the print button's visibility, builds the on-screen
        /// item rows and totals, optionally plays a sound and subscribes to dialog timeouts.
        /// </summary>
        private void ViewLoaded()
        {

            // Kept as text because the printed receipt reuses this exact string in its header,
            // opposite the terminal name.
            CurrentDateTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            TransactionID = $"{languageService.GetValue("TRANSACTION")}: {Transaction.TransactionId}";

            GetLanguageValues();
            // For stored-value sales, an offline sale fills the message placeholder with the
            // sale's grand total and an online one with the StoredValueInfo balance. Any other
            // payment type gets a fixed message with no arguments.
            if (Transaction.IsStoredValue())
            {
                if (Transaction.Offline)
                {
                    CheckoutSuccessMessage = string.Format(languageService.GetValue("CHECKOUT_SUCCESS_MESSAGE_OFFLINE"), Transaction.GetGrandTotal().ToString("c"));
                }
                else
                {
                    // If StoredValueInfo is null the format argument is null, and string.Format
                    // renders it as an empty string rather than throwing.
                    CheckoutSuccessMessage = string.Format(languageService.GetValue("CHECKOUT_SUCCESS_MESSAGE"), Transaction.StoredValueInfo?.Balance.ToString("c"));
                }
            }
            else
            {
                CheckoutSuccessMessage = string.Format(languageService.GetValue("CHECKOUT_SUCCESS_CREDIT_MESSAGE"));
            }

            // The print button shows only when a printer type is configured and the default queue
            // reports neither an error nor out-of-paper. Hidden, rather than Collapsed, keeps the
            // button's layout space.
            if (configurationService.GetValue<printerTypes>(SettingNames.DEVICES_PRINTER, printerTypes.None) != printerTypes.None)
            {
                // Queue status is read once here, so a paper or error change after load does not
                // update the button.
                LocalPrintServer printServer = new LocalPrintServer();

                sourcePrintQueue = printServer.DefaultPrintQueue;

                if (!sourcePrintQueue.IsInError && !sourcePrintQueue.IsOutOfPaper)
                {
                    PrintReceiptVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    PrintReceiptVisibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                PrintReceiptVisibility = System.Windows.Visibility.Hidden;
            }

            // An application resource named NO can override the key used for the No button text.
            // Without that resource, the literal key NO is looked up.
            string key = Application.Current.Resources["NO"] != null ? Application.Current.Resources["NO"]?.ToString() : "NO";
            NoText = languageService.GetValue(key);
            // Row2Content drives the on-screen item list. The printed receipt builds its own item
            // rows through PopulateRow3.
            Row2Content = PopulateRow2();
            PopulateOnScreenTotals();

            // The success sound plays only when the credit handler's audio alert setting is true,
            // and the default when the setting is absent is false.
            if (configurationService.GetValue(SettingNames.CREDITHANDLER_SUCCESSAUDIOALERT, false))
                Playsound();

            // Resets the age-restriction pin flag on the LogInViewModel instance the service
            // provider returns, so the flag is cleared once a sale completes.
            App.Current.Services.GetService<LogInViewModel>().isAgeRestrictionPinSuccess = false;

            // Any DialogTimeoutMessage broadcast while this view is loaded is forwarded to
            // DialogTimedOut, whatever its Name.
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) =>
            {
                DialogTimedOut(m);
            });
        }
        /// <summary>
        /// Also sets KioskName from configuration, and the printed header's TID line depends on
        /// that value.
        /// </summary>
        public void GetLanguageValues()
        {
            NoExitText = languageService.GetValue("NO_EXIT");

            YesText = languageService.GetValue("YES");

            EmailText = languageService.GetValue("EMAIL");

            SendSMSText = languageService.GetValue("SEND_TEXT_MESSAGE");

            KioskName = configurationService.GetValue(SettingNames.NAME);

            ReceiptText = languageService.GetValue("RECEIPT");

            DescriptionText = languageService.GetValue("DESCRIPTION");

            QTYText = languageService.GetValue("QTY");

            PriceText = languageService.GetValue("PRICE");

            TotalText = languageService.GetValue("TOTAL");

            PrintText = languageService.GetValue("PRINT");
        }
        /// <summary>
        /// Call this, or set Transaction, before the view loads; otherwise ViewLoaded fails on its
        /// first dereference.
        /// </summary>
        public void SetTransaction(TransactionData transaction)
        {
            this.Transaction = transaction;
        }
        /// <summary>
        /// Runs only when ViewLoaded captured a queue. It first cancels every job already listed in
        /// that queue, then prints the built Grid. Any exception is logged and swallowed, so a
        /// failed print sends no success notification.
        /// </summary>
        private void Print()
        {
            try
            {
                if (sourcePrintQueue != null)
                {
                    foreach (var job in sourcePrintQueue.GetPrintJobInfoCollection()) { job.Cancel(); }

                    // Page size is in WPF device-independent units of 1/96 inch, so 264 by 960
                    // means 2.75 by 10 inches, portrait.
                    PrintDialog printDialog = new()
                    {
                        PrintQueue = sourcePrintQueue,
                        PrintTicket =
                        {
                            PageMediaSize = new PageMediaSize(264, 960),
                            PageOrientation = PageOrientation.Portrait
                        }
                    };
                    // The job name is Print_ followed by month, day and four-digit year, an
                    // underscore, then 24-hour hours, minutes and seconds, so names change from
                    // one second to the next.
                    printDialog.PrintVisual(BuildVisualElement(), $"Print_{DateTime.Now.ToString("MMddyyyy_HHmmss")}");

                    // Reached only after PrintVisual returns without throwing, so the
                    // PrintReceiptSuccess notification means the visual was handed to the queue.
                    DialogWindowMessage dialogMsg = new()
                    {
                        Notification = "PrintReceiptSuccess"
                    };

                    WeakReferenceMessenger.Default.Send(dialogMsg);
                }
            }
            catch (Exception e)
            {
                logger.Error(e, $"An exception occurred while attempting to print");
            }
        }
        /// <summary>
        /// Assembles the receipt from top to bottom in star-sized rows: logo, terminal name and
        /// date, column headers, the item blocks, a blank spacer, the fee and total lines, the
        /// payment line and a trailing blank line. Each child takes the next row index from the
        /// running counter.
        /// </summary>
        private Grid BuildVisualElement()
        {
            int row = 0;
            Grid grid = new()
            {
                Margin = new Thickness(20, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top
            };


            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });



            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // The logo path is relative. OnLoad reads the whole image during EndInit, so the file
            // is not held open afterward, and IgnoreColorProfile skips any embedded color profile.
            bitmapImage.UriSource = new Uri("Images/DefaultBadgeLogo.png", UriKind.Relative);
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            bitmapImage.EndInit();

            Image myImage = new();
            myImage.Source = bitmapImage;
            myImage.Stretch = System.Windows.Media.Stretch.Uniform;
            myImage.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetRow(myImage, row++);
            grid.Children.Add(myImage);


            // FindResource throws if the ReceiptHeaderLabel resource is missing. The as cast
            // yields null only when the resource exists but is not a Style.
            Style TextBlockStyle = Application.Current.FindResource("ReceiptHeaderLabel") as Style;



            Grid kioskDateGrid = new();

            kioskDateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            kioskDateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The left cell shows TID plus KioskName and the right cell shows CurrentDateTime.
            // Both values come from ViewLoaded, so the header reflects the most recent load.
            TextBlock textBlock = new()
            {
                Text = $"TID: {KioskName}",
                Style = TextBlockStyle
            };
            kioskDateGrid.Children.Add(textBlock);

            textBlock = new()
            {
                Text = CurrentDateTime.ToString(),
                Style = TextBlockStyle
            };
            Grid.SetColumn(textBlock, 1);
            kioskDateGrid.Children.Add(textBlock);


            Grid.SetRow(kioskDateGrid, row++);
            grid.Children.Add(kioskDateGrid);

            Grid qtyDescriptionPriceGrid = new();

            qtyDescriptionPriceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The headers split the width 1:3:1, so on 300 units of width quantity gets 60,
            // description 180 and price 60.
            qtyDescriptionPriceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            qtyDescriptionPriceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            textBlock = new()
            {
                Text = languageService.GetValue("QTY"),
                Style = TextBlockStyle
            };
            qtyDescriptionPriceGrid.Children.Add(textBlock);

            textBlock = new()
            {
                Text = languageService.GetValue("DESCRIPTION"),
                Style = TextBlockStyle
            };
            Grid.SetColumn(textBlock, 1);
            qtyDescriptionPriceGrid.Children.Add(textBlock);

            textBlock = new()
            {
                Text = languageService.GetValue("PRICE"),
                Style = TextBlockStyle
            };
            Grid.SetColumn(textBlock, 2);
            qtyDescriptionPriceGrid.Children.Add(textBlock);

            Grid.SetRow(qtyDescriptionPriceGrid, row++);
            grid.Children.Add(qtyDescriptionPriceGrid);


            StackPanel row3 = PopulateRow3();
            Grid.SetRow(row3, row++);
            grid.Children.Add(row3);

            // Empty text blocks act as blank lines around the totals section of the printout.
            TextBlock continueText = new()
            {
                Text = ""
            };
            Grid.SetRow(continueText, row++);
            grid.Children.Add(continueText);

            StackPanel printableSummary = BuildPrintableSummary();
            Grid.SetRow(printableSummary, row++);
            grid.Children.Add(printableSummary);

            StackPanel aidSummary = BuildAidSummary();
            Grid.SetRow(aidSummary, row++);
            grid.Children.Add(aidSummary);

            TextBlock lineFeedText = new()
            {
                Text = ""
            };
            Grid.SetRow(lineFeedText, row++);
            grid.Children.Add(lineFeedText);

            return grid;
        }

        /// <summary>
        /// Builds the payment line in three rows: a blank spacer, then the masked card or account
        /// with the payment type and total, then an empty row. For last four digits 1234, a payment
        /// type whose string form is Credit and a total of 12.5, the middle row reads *1234 CREDIT
        /// TOTAL PAYMENT $12.50 under a US culture.
        /// </summary>
        private StackPanel BuildAidSummary()
        {
            // GetSaleTotal is the same source the on-screen totals and the printed fee lines use,
            // so all three show matching amounts.
            var saleTotal = Transaction.GetSaleTotal();
            // The account or card the sale was paid with; the kiosk learns no chip application id (AID)
            string last4 = CardNumbers.Last4(Transaction.IsStoredValue() ? Transaction.GetStoredValueCardNumber() : CardNumbers.GetPan(Transaction.CardSwipes.FirstOrDefault()));
            StackPanel printableSummary = new();
            Grid spGrid = new();
            spGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            spGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            spGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            Viewbox viewBox = new() { Style = Application.Current.FindResource("RightAlignedViewBox") as Style };
            TextBlock txt = new()
            {
                Text = $" "
            };
            viewBox.Child = txt;
            Grid.SetRow(viewBox, 0);
            spGrid.Children.Add(viewBox);

            viewBox = new() { Style = Application.Current.FindResource("RightAlignedViewBox") as Style };
            txt = new()
            {
                Text = $"*{last4} {Transaction.Sale.PaymentTypeId.ToString().ToUpper()} TOTAL PAYMENT {saleTotal.Total.ToString("c")}",
                Style = Application.Current.FindResource("ReceiptSmallTextBlock") as Style
            };
            viewBox.Child = txt;
            Grid.SetRow(viewBox, 1);
            spGrid.Children.Add(viewBox);

            viewBox = new() { Style = Application.Current.FindResource("RightAlignedViewBox") as Style };
            txt = new()
            {
                Text = string.Empty,
                Style = Application.Current.FindResource("ReceiptSmallTextBlock") as Style
            };
            viewBox.Child = txt;
            Grid.SetRow(viewBox, 2);
            spGrid.Children.Add(viewBox);
            printableSummary.Children.Add(spGrid);

            return printableSummary;
        }
        /// <summary>
        /// Builds the printed item blocks, one two-row grid per sale item. The first row holds
        /// quantity, name and line total, and the second holds a per-unit breakdown. An empty
        /// SaleItems list gives an empty panel.
        /// </summary>
        private StackPanel PopulateRow3()
        {
            decimal rowTotal = 0.00m;
            StackPanel printableSummary = new();

            Style QTYStyle = Application.Current.FindResource("LeftAlignedViewBox") as Style;
            Style DescriptionStyle = Application.Current.FindResource("CenterAlignedViewBox") as Style;
            Style PriceStyle = Application.Current.FindResource("RightAlignedViewBox") as Style;

            Style TextBlockStyle = Application.Current.FindResource("ReceiptTextBlock") as Style;


            foreach (SaleItem saleItem in Transaction.Sale.SaleItems)
            {
                // The line total is rounded to cents away from zero. Price 0.125 at quantity 1
                // gives 0.13, where the default banker's rounding would give 0.12; price 1.333 at
                // quantity 3 gives 3.999, shown as 4.00.
                rowTotal = saleItem.Price * saleItem.Quantity;
                rowTotal = Math.Round(rowTotal, 2, MidpointRounding.AwayFromZero);

                Grid spGrid = new();
                spGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                spGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                Grid itemGrid = new();
                // Weights of .1, 1, 8, 2 and .1 leave thin side margins and give the name 8 of the
                // 11.2 width shares.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });

                Viewbox vb = new()
                {
                    Style = QTYStyle
                };
                TextBlock textBlock = new()
                {
                    Text = saleItem.Quantity.ToString(),
                    Style = TextBlockStyle
                };
                vb.Child = textBlock;
                Grid.SetColumn(vb, 1);
                itemGrid.Children.Add(vb);

                vb = new()
                {
                    Style = QTYStyle
                };
                TextBlock pNameTxtBlock = new()
                {
                    Text = saleItem.ProductName,
                    Style = TextBlockStyle,
                    Padding = new Thickness(5)

                };
                vb.Child = pNameTxtBlock;
                Grid.SetColumn(vb, 2);
                itemGrid.Children.Add(vb);

                vb = new()
                {
                    Style = PriceStyle
                };
                textBlock = new()
                {
                    Text = rowTotal.ToString("c"),
                    Style = TextBlockStyle
                };
                vb.Child = textBlock;
                Grid.SetColumn(vb, 3);
                itemGrid.Children.Add(vb);

                Grid.SetRow(itemGrid, 0);
                spGrid.Children.Add(itemGrid);

                Grid priceGrid = new();
                priceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                priceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                priceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                priceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                priceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });

                // A quantity above 1 prints a breakdown such as 3 @ $1.50 ea under the name.
                // Otherwise a single space is printed, so the second row still takes one line of
                // text.
                if (saleItem.Quantity > 1)
                {
                    vb = new()
                    {
                        Style = PriceStyle
                    };
                    TextBlock unitPriceTxtBlock = new()
                    {
                        Text = $"{saleItem.Quantity} @ {saleItem.Price.ToString("c")} ea",
                        Style = TextBlockStyle
                    };
                    vb.Child = unitPriceTxtBlock;
                    Grid.SetColumn(vb, 2);
                    priceGrid.Children.Add(vb);
                }
                else
                {
                    vb = new()
                    {
                        Style = PriceStyle
                    };
                    TextBlock unitPriceTxtBlock = new()
                    {
                        Text = $" ",
                        Style = TextBlockStyle
                    };
                    vb.Child = unitPriceTxtBlock;
                    Grid.SetColumn(vb, 2);
                    priceGrid.Children.Add(vb);
                }


                Grid.SetRow(priceGrid, 1);
                spGrid.Children.Add(priceGrid);

                printableSummary.Children.Add(spGrid);
            }

            return printableSummary;
        }
        /// <summary>
        /// Builds the on-screen item list, one row per sale item with name, quantity, unit price
        /// and line total. The line total uses the same cent rounding as PopulateRow3.
        /// </summary>
        private StackPanel PopulateRow2()
        {
            decimal rowTotal = 0.00m;
            StackPanel printableSummary = new();

            Style QTYStyle = Application.Current.FindResource("LeftAlignedViewBox") as Style;
            Style DescriptionStyle = Application.Current.FindResource("CenterAlignedViewBox") as Style;
            Style PriceStyle = Application.Current.FindResource("RightAlignedViewBox") as Style;

            Style TextBlockStyle = Application.Current.FindResource("ReceiptTextBlock") as Style;

            foreach (SaleItem saleItem in Transaction.Sale.SaleItems)
            {
                rowTotal = saleItem.Price * saleItem.Quantity;
                rowTotal = Math.Round(rowTotal, 2, MidpointRounding.AwayFromZero);

                Grid spGrid = new();
                // Weights of .1, 8, 1, 1.7, 1.3 and .1 give the name 8 of the 12.2 width shares.
                // All four text cells use the left-aligned view box style.
                spGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                spGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                spGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                spGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.7, GridUnitType.Star) });
                spGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });
                spGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });


                Viewbox vb = new() { Style = QTYStyle };
                TextBlock textBlock = new()
                {
                    Text = saleItem.ProductName,
                    Style = TextBlockStyle,
                    Padding = new Thickness(5)
                };
                vb.Child = textBlock;
                Grid.SetColumn(vb, 1);
                spGrid.Children.Add(vb);

                vb = new() { Style = QTYStyle };
                textBlock = new()
                {
                    Text = $"{saleItem.Quantity}",
                    Style = TextBlockStyle
                };
                vb.Child = textBlock;
                Grid.SetColumn(vb, 2);
                spGrid.Children.Add(vb);

                vb = new() { Style = QTYStyle };
                textBlock = new()
                {
                    Text = $"{saleItem.Price.ToString("c")}",
                    Style = TextBlockStyle
                };
                vb.Child = textBlock;
                Grid.SetColumn(vb, 3);
                spGrid.Children.Add(vb);

                vb = new() { Style = QTYStyle };
                textBlock = new()
                {
                    Text = $"{rowTotal.ToString("c")}",
                    Style = TextBlockStyle
                };
                vb.Child = textBlock;
                Grid.SetColumn(vb, 4);
                spGrid.Children.Add(vb);

                printableSummary.Children.Add(spGrid);
            }

            return printableSummary;
        }
        /// <summary>
        /// Lists the printed amounts in a fixed order: subtotal, product fee, discount, tax,
        /// deposit, then total. PopulateFeesandTotals decides which of them appear.
        /// </summary>
        private StackPanel BuildPrintableSummary()
        {
            StackPanel printableSummary = new();

            var saleTotal = Transaction.GetSaleTotal();

            PopulateFeesandTotals(printableSummary, saleTotal.SubTotal, languageService.GetValue("SUBTOTAL"));
            PopulateFeesandTotals(printableSummary, saleTotal.TotalFees, languageService.GetValue("PRODUCT_FEE"));
            PopulateFeesandTotals(printableSummary, saleTotal.TotalDiscounts, languageService.GetValue("DISCOUNT"));
            PopulateFeesandTotals(printableSummary, saleTotal.TotalTaxes, languageService.GetValue("TAX"));
            PopulateFeesandTotals(printableSummary, saleTotal.TotalDeposits, languageService.GetValue("DEPOSIT"));
            PopulateFeesandTotals(printableSummary, saleTotal.Total, languageService.GetValue("TOTAL"));


            return printableSummary;
        }
        /// <summary>
        /// Adds a label-and-amount row only when the amount is positive, with one exception: tax
        /// always prints, even at zero. The tax test compares the translated label text, so any row
        /// whose translation equals TAX's also always prints. A zero or negative fee, discount or
        /// deposit is left off the printout.
        /// </summary>
        private void PopulateFeesandTotals(StackPanel sp, decimal feeOrTotal, string feeOrTotalName)
        {
            if (feeOrTotalName == languageService.GetValue("TAX") || feeOrTotal > 0)
            {
                Grid feeTotalGrid = new();
                feeTotalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                feeTotalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                feeTotalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                feeTotalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                feeTotalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });


                Style TextBlockStyle = Application.Current.FindResource("ReceiptTextBlock") as Style;

                TextBlock Column3Text = new()
                {
                    Text = $"{feeOrTotalName}",
                    Style = TextBlockStyle
                };
                Grid.SetColumn(Column3Text, 2);
                feeTotalGrid.Children.Add(Column3Text);

                TextBlock Column4Text = new()
                {
                    Text = $"{feeOrTotal.ToString("c")}",
                    Style = TextBlockStyle
                };
                Grid.SetColumn(Column4Text, 3);
                feeTotalGrid.Children.Add(Column4Text);

                sp.Children.Add(feeTotalGrid);
            }
        }
        /// <summary>
        /// Builds the on-screen totals. Subtotal and tax always appear, while fee, discount and
        /// deposit appear only when nonzero. The grand total goes to GrandTotalValue instead of the
        /// list.
        /// </summary>
        private void PopulateOnScreenTotals()
        {
            var saleTotal = Transaction.GetSaleTotal();

            List<CartTotal> cartTotals = new();

            cartTotals.Add(new CartTotal() { Name = languageService.GetValue("SUBTOTAL"), Amount = saleTotal.SubTotal });
            // This list tests for nonzero, so a negative fee, discount or deposit still shows on
            // screen, while the printout keeps only positive ones.
            if (saleTotal.TotalFees != 0)
                cartTotals.Add(new CartTotal() { Name = languageService.GetValue("FEE"), Amount = saleTotal.TotalFees });
            if (saleTotal.TotalDiscounts != 0)
                cartTotals.Add(new CartTotal() { Name = languageService.GetValue("DISCOUNT"), Amount = saleTotal.TotalDiscounts });

            var tax = languageService.GetValue("TAX");
            // The rate joins the tax label only when there is one nonzero rate. For example, 0.075
            // under a US culture turns TAX into TAX (7.50%), while mixed rates keep the plain
            // label.
            if (saleTotal.TaxRate != 0 && !saleTotal.MultipleTaxRates)
                tax = tax + " (" + saleTotal.TaxRate.ToString("p") + ")";
            cartTotals.Add(new CartTotal() { Name = tax, Amount = saleTotal.TotalTaxes });

            if (saleTotal.TotalDeposits != 0)
                cartTotals.Add(new CartTotal() { Name = languageService.GetValue("DEPOSIT"), Amount = saleTotal.TotalDeposits });

            this.GrandTotalValue = saleTotal.Total;

            CartTotals = cartTotals.ToArray();
        }
        /// <summary>
        /// Dispatcher.Invoke runs the open and play calls on the application's dispatcher thread,
        /// where the App's MediaPlayer is accessed, and blocks until they finish. Failures are
        /// logged and swallowed, so the success screen still loads.
        /// </summary>
        private void Playsound()
        {
            try
            {
                App.Current.Dispatcher.Invoke(() =>
                {
                    (Application.Current as App).MediaPlayer.Open(new System.Uri($"Sounds/TransactionSuccess.wav", System.UriKind.Relative));
                    (Application.Current as App).MediaPlayer.Play();
                });
            }
            catch (Exception e)
            {
                logger.Error(e, $"An exception occurred while playing cancelation audio alert");
            }
        }
        /// <summary>
        /// The incoming message is not inspected, so every timeout becomes the same notification to
        /// the dialog host.
        /// </summary>
        private void DialogTimedOut(DialogTimeoutMessage msg)
        {
            var sendMessage = new DialogWindowMessage()
            {
                Notification = "DialogTimeoutCheckoutSuccessDialogue",
            };

            WeakReferenceMessenger.Default.Send(sendMessage);
        }

        /// <summary>
        /// The SMS receipt view model receives the sale before the message is sent.
        /// WeakReferenceMessenger delivers synchronously, so any handler that opens the dialog
        /// already sees that sale.
        /// </summary>
        private void SMS()
        {
            var checkoutSuccessReceiptSMS = App.Current.Services.GetService<ReceiptSMSViewModel>();

            checkoutSuccessReceiptSMS.Transaction = this.Transaction;

            var dialogMessage = new DialogWindowMessage()
            {
                UserControlType = typeof(ReceiptSMSControl),
                Notification = "SMSReceipt"
            };

            WeakReferenceMessenger.Default.Send(dialogMessage);
        }
        /// <summary>
        /// Follows the same sequence as SMS, using the email receipt view model and control
        /// instead.
        /// </summary>
        private void Email()
        {

            var checkoutSuccessReceiptEmail = App.Current.Services.GetService<ReceiptEmailViewModel>();

            checkoutSuccessReceiptEmail.Transaction = this.Transaction;

            var dialogMessage = new DialogWindowMessage()
            {
                UserControlType = typeof(ReceiptEmailControl),
                Notification = "EmailReceipt"
            };

            WeakReferenceMessenger.Default.Send(dialogMessage);
        }

        /// <summary>
        /// Sends the CloseReceipt notification with a null control type, so no new view is named
        /// for the dialog host to open.
        /// </summary>
        private void No()
        {
            var dialogMessage = new DialogWindowMessage()
            {
                UserControlType = null,
                Notification = "CloseReceipt"
            };

            WeakReferenceMessenger.Default.Send(dialogMessage);
        }

        private void Yes()
        {
            var checkoutSuccessReceipt = App.Current.Services.GetService<CheckoutSuccessViewModel>();

            checkoutSuccessReceipt.SetTransaction(this.Transaction);

            var dialogMessage = new DialogWindowMessage()
            {
                UserControlType = typeof(CheckoutSuccessReceiptControl),
                DialogTimeout = new DialogTimeoutMessage() { Name = "Receipt Display", Timeout = 10000 },
                Notification = "ReceiptDisplay"
            };

            WeakReferenceMessenger.Default.Send(dialogMessage);
        }
    }
}
