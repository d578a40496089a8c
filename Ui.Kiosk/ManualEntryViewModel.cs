/*
 * Backs a kiosk screen where an operator types a barcode or picks a recent one, and starts cash or
 * card payments through device services. Text reaches the view through properties that raise
 * change notifications, and button presses arrive as relay commands wired in the constructor.
 * ViewLoaded has to run before the panel or bill list is used, because it sets the captions,
 * rebuilds the button panel from the barcode history and starts a new bill list. Each selected
 * barcode goes to the barcode scanner device and moves to the front of the history, and the panel
 * of buttons is then rebuilt in code instead of by a template.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Configuration;
using Service.Device;
using Service.Language;
using Service.Session;
using Service.UcbMonitor;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class ManualEntryViewModel : ObservableObject
    {
        private string barcodeString;

        public string BarcodeString
        {
            get { return barcodeString; }
            set { barcodeString = value; OnPropertyChanged(nameof(BarcodeString)); }
        }

        /// <summary>
        /// Built in code by PreviousBarcodesToButtons and exposed as a ready-made panel that the
        /// view can host directly.
        /// </summary>
        private StackPanel previousBarcodes;

        public StackPanel PreviousBarcodes
        {
            get { return previousBarcodes; }
            set { previousBarcodes = value; OnPropertyChanged(nameof(PreviousBarcodes)); }
        }


        private string _cancelText;

        public string CancelText
        {
            get { return _cancelText; }
            set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); }
        }

        private string _scanText;

        public string ScanText
        {
            get { return _scanText; }
            set { _scanText = value; OnPropertyChanged(nameof(ScanText)); }
        }

        private ISessionService sessionService;
        private IShoppingActivity shoppingActivity;
        private IDeviceService deviceService;
        private ILanguageService languageService;
        private IUcbMonitorService UCBMonitorService;

        public event EventHandler<TransactionData> BillInserted;
        public TransactionData Transaction { get; set; }

        public ICommand SelectBarcodeCommand { get; }
        public ICommand ScanCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand CashCommand { get; }
        public ICommand CreditCommand { get; }

        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        private const string ACTIVITY_NAME = "CashCheckoutActivity";
        /// <summary>
        /// Newest-first history of selected barcodes with no duplicates. It lives as long as the
        /// view model, so it survives ViewUnloaded, which only clears the panel's buttons.
        /// </summary>
        private List<string> barcodes;

        private List<Bill> bills;
        private int InsertedCashAmount;

        /// <summary>
        /// Stores the services and wires each command to its private handler. The history starts
        /// empty and the panel blank until ViewLoaded fills them.
        /// </summary>
        public ManualEntryViewModel(ISessionService sessionService, IDeviceService deviceService, ILanguageService languageService, IUcbMonitorService UCBMonitorService)
        {
            this.sessionService = sessionService;
            this.deviceService = deviceService;
            this.languageService = languageService;
            this.UCBMonitorService = UCBMonitorService;
            barcodes = new List<string>();
            PreviousBarcodes = new StackPanel();
            SelectBarcodeCommand = new RelayCommand<string>(SelectBarcode);
            ScanCommand = new RelayCommand(Scan);
            CashCommand = new RelayCommand<string>(Cash);
            CancelCommand = new RelayCommand(Cancel);
            CreditCommand = new RelayCommand<string>(Credit);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewLoaded()
        {
            BarcodeString = String.Empty;
            CancelText = languageService.GetValue("CANCEL");
            ScanText = languageService.GetValue("SCAN");
            // PreviousBarcodesToButtons already assigns the property itself, so this assignment
            // stores the same instance a second time.
            PreviousBarcodes = PreviousBarcodesToButtons();
            // A new list on every load, so bills do not carry over from one visit to the view to
            // the next.
            bills = new List<Bill>();
        }

        private void ViewUnloaded()
        {
            // Removes the buttons and their bindings but keeps the barcode list, so the next
            // ViewLoaded can rebuild the same buttons.
            PreviousBarcodes.Children.Clear();
        }

        /// <summary>
        /// Chooses a hardcoded CardData record by matching the command parameter against four
        /// card-type strings and hands it to the magnetic stripe reader's ManualCreditPayment. A
        /// null or unrecognized card type matches no case, so nothing is sent.
        /// </summary>
        private void Credit(string CardType)
        {
            // Looked up before the switch, so the device is fetched even when no case matches.
            IMagneticStripeReader MSR = deviceService.GetDevice<IMagneticStripeReader>();

            switch (CardType)
            {
                
                case "Discover":
                    CardData cardDataD = new CardData()
                    {
                        KeySerialNumber = null,
                        KeyTransmissionBlock = "/wECAQEEAoFGAgEH5wUSTDT6jRZwb3NAc2VjdXJlZXhjaGFuZ2UubmV0k583qn5swFiaYbVZ/1RoQlAcMsFcaq8c0Sw8dcXzpvkZmZ7T4iEzC04PLWaU7vtgydB0E7+/I6QrR9EicljTTG0Eg2EdEbkTJUZ3XQYzLyBkGMn/tkccSmZMEkModLs4GuYvKftIuSVLIx/lEw82vYEgcAlj1ta4hFNuqunFlqkArkCFjvI0cCtdY7Dc2kbqTV9ZnTA90c0l5o+751sePhbN49sZ",
                        Track1 = null,
                        Track1Masked = "B6510006060133^USA SUPP/TEST CARD 04     ^2312201eiqUjLq4Jd0bwh2H",
                        Track2 = "6510006060133=2312201eiqUjLq4Jd0bwh2H",
                        Track2Masked = ";6510006060133=2312201eiqUjLq4Jd0bwh2H?",
                        Track3 = string.Empty,
                        Track3Masked = string.Empty
                    };

                    MSR.ManualCreditPayment(cardDataD);
                    break;

                case "Visa":
                    CardData cardDataV = new CardData()
                    {
                        KeySerialNumber = null,
                        KeyTransmissionBlock = "/wECAQEEAoFGAgEH5wURTDT6jRZwb3NAc2VjdXJlZXhjaGFuZ2UubmV0t7u4TG7OZEspoZFytJHSaRsEQolGfsYrHQ3Ce6Gjqew+owcCtOLuARZQtvI6y9+Rn+X9zJul1qlunPH8W671Oq4VfaIyjvcJQT4lsn47hp5/YhvpLML0dvsKRpyd6rjPR6bEn7Vbzwe2nOZOXNXrLAVki0jD5NlRcwITLJNKeLEAH/yPz0kJP4kJya23vx8UJCI5htdsYnQGbspMh5AU/YdAKFnh",
                        Track1 = null,
                        Track1Masked = "B4012007060016^VI TEST CREDIT^2512101T+/8qoaJAHEfnSX24x6c",
                        Track2 = "4012007060016=2512101G7joL8qwu2cbMMi8",
                        Track2Masked = ";4012007060016=2512101G7joL8qwu2cbMMi8?",
                        Track3 = string.Empty,
                        Track3Masked = string.Empty
                    };
                    
                    MSR.ManualCreditPayment(cardDataV);
                    break;

                case "Master":
                    CardData cardDataM = new CardData()
                    {
                        KeySerialNumber = null,
                        KeyTransmissionBlock = "/wECAQEEAoFGAgEH5wUSTDT6jRZwb3NAc2VjdXJlZXhjaGFuZ2UubmV0k583qn5swFiaYbVZ/1RoQlAcMsFcaq8c0Sw8dcXzpvkZmZ7T4iEzC04PLWaU7vtgydB0E7+/I6QrR9EicljTTG0Eg2EdEbkTJUZ3XQYzLyBkGMn/tkccSmZMEkModLs4GuYvKftIuSVLIx/lEw82vYEgcAlj1ta4hFNuqunFlqkArkCFjvI0cCtdY7Dc2kbqTV9ZnTA90c0l5o+751sePhbN49sZ",
                        Track1 = null,
                        Track1Masked = "B2223005065780^TEST CARD/EMV BIN-2^191210191EE+bIEZ0y+DZs6",
                        Track2 = "2223005065780=191210191EE+bIEZ0y+DZs6",
                        Track2Masked = ";2223005065780=191210191EE+bIEZ0y+DZs6?",
                        Track3 = string.Empty,
                        Track3Masked = string.Empty
                    };

                    MSR.ManualCreditPayment(cardDataM);
                    break;

                case "Amex":
                    CardData cardDataA = new CardData()
                    {
                        KeySerialNumber = null,
                        KeyTransmissionBlock = "/wECAQEEAoFGAgEH5wURTDT6jRZwb3NAc2VjdXJlZXhjaGFuZ2UubmV0t7u4TG7OZEspoZFytJHSaRsEQolGfsYrHQ3Ce6Gjqew+owcCtOLuARZQtvI6y9+Rn+X9zJul1qlunPH8W671Oq4VfaIyjvcJQT4lsn47hp5/YhvpLML0dvsKRpyd6rjPR6bEn7Vbzwe2nOZOXNXrLAVki0jD5NlRcwITLJNKeLEAH/yPz0kJP4kJya23vx8UJCI5htdsYnQGbspMh5AU/YdAKFnh",
                        Track1 = null,
                        Track1Masked = "B372700791018^AMEX TEST CARD^25129904ArAhJ8qdoY",
                        Track2 = "372700871018=2512990TSYvtfM4N",
                        Track2Masked = ";372700871018=2512990TSYvtfM4N?",
                        Track3 = string.Empty,
                        Track3Masked = string.Empty
                    };

                    MSR.ManualCreditPayment(cardDataA);
                    break;
            }
        }

        /// <summary>
        /// Passes the amount string from the command parameter unchanged. Any parsing or checking
        /// is left to the bill validator's CashPayment.
        /// </summary>
        private void Cash(string CashAmount)
        {
            IBillValidator billValidator = deviceService.GetDevice<IBillValidator>();
            billValidator.CashPayment(CashAmount);
        }

        /// <summary>
        /// Sends the barcode to the scanner device, then updates the history. For example, with [A,
        /// B, C], selecting B removes it and reinserts it at index 0, giving [B, A, C], and a new
        /// barcode D gives [D, A, B, C]. Null or empty input does nothing at all.
        /// </summary>
        private void SelectBarcode(string barcode)
        {
            if (!string.IsNullOrEmpty(barcode))
            {
                var scanner = deviceService.GetDevice<IBarcodeScanner>();
                scanner.ScanBarcode(barcode);

                if (barcodes.Contains(barcode))
                {
                    barcodes.Remove(barcode);
                }

                barcodes.Insert(0, barcode);
                // The return value is ignored because the method replaces PreviousBarcodes itself,
                // and that raises the change notification that refreshes the view.
                PreviousBarcodesToButtons();
            }
        }

        /// <summary>
        /// Submits whatever was typed into BarcodeString. The text box is not cleared afterwards.
        /// </summary>
        private void Scan()
        {
            SelectBarcode(BarcodeString);
        }

        /// <summary>
        /// Replaces the panel with a new StackPanel that holds one button per history entry, in
        /// history order, so the newest barcode is on top. The old panel is dropped, not edited.
        /// </summary>
        private StackPanel PreviousBarcodesToButtons()
        {
            PreviousBarcodes = new StackPanel();

            foreach (var item in barcodes)
            {
                var button = new Button
                {
                    Margin = new Thickness(0, 2, 0, 2),
                    Style = Application.Current.FindResource("DefaultButton") as Style
                };
                
                // A Binding with only a path resolves against the button's inherited DataContext,
                // so the command reaches this view model when the panel sits under a view bound to
                // it.
                button.SetBinding(ButtonBase.CommandProperty, new Binding(nameof(SelectBarcodeCommand)));
                // Setting Source to the string itself makes that barcode the parameter
                // SelectBarcode receives when the button is pressed.
                button.SetBinding(ButtonBase.CommandParameterProperty, new Binding { Source = item });
                button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                button.VerticalContentAlignment = VerticalAlignment.Stretch;

                Grid grid = new Grid()
                {
                    Margin = new Thickness(0, 5, 0, 5)
                };

                // The grid has a single star-sized column, so the centered text spans the full
                // button width.
                ColumnDefinition colDef = new ColumnDefinition
                {
                    Width = new GridLength(5, GridUnitType.Star),
                };
                grid.ColumnDefinitions.Add(colDef);

                TextBlock textBlock = new TextBlock
                {
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Text = item,
                    Style = Application.Current.FindResource("OperatorPageRegularTextBlock") as Style
                };
                Grid.SetColumn(textBlock, 0);
                grid.Children.Add(textBlock);

                button.Content = grid;

                PreviousBarcodes.Children.Add(button);
            }

            return PreviousBarcodes;
        }

        /// <summary>
        /// Passes false to MakeF4PartVisible on the MainViewModel taken from the application's
        /// service provider.
        /// </summary>
        private void Cancel()
        {
            App.Current.Services.GetService<MainViewModel>().MakeF4PartVisible(false);
        }
    }
}
