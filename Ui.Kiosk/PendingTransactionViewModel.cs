/*
 * Lists offline sales from the equipment repository and lets the user retry one through the credit
 * handler. DisplayTransactions reloads OfflineSales and turns each sale into a PendingTransaction
 * row by parsing its card-swipe and sale XML. Loaded and each Retry call it, so the rows reflect
 * the repository after every load and retry. Retry looks up the chosen sale by its TransactionId2
 * in OfflineSales, so it depends on an earlier DisplayTransactions. Column labels are taken from
 * the language service once, in the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using DataModel.Repositories;
using Service.CreditHandler;
using Service.CreditHandler.Helpers;
using Service.Language;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Xml;

namespace Ui.Kiosk
{
    public class PendingTransactionViewModel: ObservableObject
    {
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public ICommand ReturnWelcome { get; private set; }
        /// <summary>
        /// Takes the TransactionID of the chosen row as its string parameter.
        /// </summary>
        public ICommand RetryCommand { get; private set; }

        private string cardSwipeData;
        public string CardSwipeData
        {
            get { return cardSwipeData; }
            set
            {
                cardSwipeData = value;
                OnPropertyChanged(nameof(CardSwipeData));
            }
        }
        private string numberOfAttempts;
        public string NumberOfAttempts
        {
            get { return numberOfAttempts; }
            set
            {
                numberOfAttempts = value;
                OnPropertyChanged(nameof(NumberOfAttempts));
            }
        }
        private string transactionResult;
        public string TransactionResult
        {
            get { return transactionResult; }
            set
            {
                transactionResult = value;
                OnPropertyChanged(nameof(TransactionResult));
            }
        }
        private string transactionDate;
        public string TransactionDate
        {
            get { return transactionDate; }
            set
            {
                transactionDate = value;
                OnPropertyChanged(nameof(TransactionDate));
            }
        }
        private string transactionAmount;
        public string TransactionAmount
        {
            get { return transactionAmount; }
            set
            {
                transactionAmount = value;
                OnPropertyChanged(nameof(TransactionAmount));
            }
        }

        private string transactionID;

        public string TransactionID
        {
            get { return transactionID; }
            set 
            {
                transactionID = value;
                OnPropertyChanged(nameof(TransactionID));
            }
        }
        private string pendingHeader;

        public string PendingHeader
        {
            get { return pendingHeader; }
            set 
            {
                pendingHeader = value;
                OnPropertyChanged(nameof(PendingHeader));
            }
        }
        private string dateText;

        public string DateText
        {
            get { return dateText; }
            set
            {
                dateText = value;
                OnPropertyChanged(nameof(DateText));
            }
        }
        private string last4DigitsText;

        public string Last4DigitsText
        {
            get { return last4DigitsText; }
            set
            {
                last4DigitsText = value;
                OnPropertyChanged(nameof(Last4DigitsText));
            }
        }
        private string amountText;

        public string AmountText
        {
            get { return amountText; }
            set
            {
                amountText = value;
                OnPropertyChanged(nameof(AmountText));
            }
        }
        private string numberOfAttemptsText;

        public string NumberOfAttemptsText
        {
            get { return numberOfAttemptsText; }
            set
            {
                numberOfAttemptsText = value;
                OnPropertyChanged(nameof(NumberOfAttemptsText));
            }
        }
        private string messageText;

        public string MessageText
        {
            get { return messageText; }
            set
            {
                messageText = value;
                OnPropertyChanged(nameof(MessageText));
            }
        }
        private string retryText;

        public string RetryText
        {
            get { return retryText; }
            set
            {
                retryText = value;
                OnPropertyChanged(nameof(RetryText));
            }
        }
        private string typeText;

        public string TypeText
        {
            get { return typeText; }
            set
            {
                typeText = value;
                OnPropertyChanged(nameof(TypeText));
            }
        }

        private string paymentType;

        public string PaymentType
        {
            get { return paymentType; }
            set { paymentType = value; OnPropertyChanged(nameof(PaymentType)); }
        }

        private ObservableCollection<PendingTransaction> pendingTransactions;
        public ObservableCollection<PendingTransaction> PendingTransactions
        {
            get
            {
                return pendingTransactions;
            }
            set
            {
                pendingTransactions = value;
                OnPropertyChanged(nameof(PendingTransactions));
            }
        }
        public Type NextMenu { get; set; }
        private ILanguageService languageService;
        private IEquipmentRepository equipmentRepository;
        private ICreditHandlerService creditHandlerService;
        /// <summary>
        /// Sales from the last DisplayTransactions call. Retry searches this list, so it stays null
        /// until the view has loaded.
        /// </summary>
        List<Transaction> OfflineSales;
        public PendingTransactionViewModel(ILanguageService languageService, IEquipmentRepository equipmentRepository, ICreditHandlerService creditHandlerService)
        {
            this.languageService = languageService;
            this.equipmentRepository = equipmentRepository;
            this.creditHandlerService = creditHandlerService;

            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
            ReturnWelcome = new RelayCommand(Exit);
            RetryCommand = new RelayCommand<string>(Retry);
            PendingTransactions = new ObservableCollection<PendingTransaction>();
            // Labels are fetched once at construction, so they stay in the language that was
            // active then for as long as this view model exists.
            LanguageLoad();
        }

        /// <summary>
        /// Nothing to release on unload; OfflineSales is replaced on the next load.
        /// </summary>
        private void Unloaded()
        {

        }

        private void LanguageLoad()
        {
            PendingHeader = languageService.GetValue("PENDING_TRANSACTIONS");
            DateText = languageService.GetValue("DATE");
            Last4DigitsText = languageService.GetValue("LAST_4_DIGITS");
            AmountText = languageService.GetValue("AMOUNT");
            NumberOfAttemptsText = languageService.GetValue("NUMBER_OF_ATTEMPS");
            MessageText = languageService.GetValue("MESSAGE");
            RetryText = languageService.GetValue("RETRY");
            TypeText = languageService.GetValue("TYPE");
        }

        /// <summary>
        /// If several sales share the id, the last one in OfflineSales wins.
        /// </summary>
        private void Retry(string TransactionId)
        {
            var transaction = new Transaction();
            foreach (var offlineSale in OfflineSales)
            {
                if(offlineSale.TransactionId2 == TransactionId)
                {
                    transaction = offlineSale;
                }
            }
            // Submits the stored sale data again, then reloads the list from the repository to
            // reflect any change the retry caused.
            creditHandlerService.Client.ProcessTransaction(transaction.LoadFromData());
            DisplayTransactions();
        }

        private void Loaded()
        {
            DisplayTransactions();
        }

        private void DisplayTransactions()
        {
            // Re-reading the repository on every refresh keeps OfflineSales in step with the rows
            // that Retry looks up.
            OfflineSales = equipmentRepository.GetOfflineSales();
            // Clearing the bound collection before refilling stops each sale from appearing twice
            // across refreshes.
            PendingTransactions.Clear();
            foreach (var transaction in OfflineSales)
            {
                var cardswipe = new XmlDocument();
                // CardSwipeData must be well-formed XML; LoadXml throws otherwise.
                cardswipe.LoadXml(transaction.CardSwipeData);
                var track = cardswipe.SelectNodes("/ArrayOfCardData/CardData/Track2");
                // The text of the first Track2 node, up to its first '=', is taken as the card
                // number; for example "123456=789" gives "123456". Without a Track2 node, an empty
                // string goes to CardNumbers.Last4.
                var trackNumber = track.Count > 0 ? track[0].InnerText.Split('=')[0] : string.Empty;


                var saleData = new XmlDocument();
                // SaleData must hold at least one /Sale/GrandTotal node and one
                // /Sale/PaymentTypeId node, since the first of each is read by index below.
                saleData.LoadXml(transaction.SaleData);
                var amount = saleData.SelectNodes("/Sale/GrandTotal");
                var payment = saleData.SelectNodes("/Sale/PaymentTypeId");
                // A null TransactionResult is shown as the text "Null". The amount is the
                // GrandTotal text with a dollar sign in front, so 12.50 shows as $12.50.
                var pendingTransaction = new PendingTransaction()
                {
                    TransactionID = transaction.TransactionId2,
                    CardSwipeData = CardNumbers.Last4(trackNumber),
                    NumberOfAttempts = transaction.NumberOfAttempts.ToString(),
                    TransactionResult = transaction.TransactionResult == null ? "Null" : transaction.TransactionResult,
                    TransactionAmount = "$"+amount[0].InnerText,
                    TransactionDate = transaction.TransactionDate,
                    PaymentType = payment[0].InnerText
                };
                PendingTransactions.Add(pendingTransaction);
            }
        }

        /// <summary>
        /// Closes the dialog without further processing of pending sales.
        /// </summary>
        private void Exit()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage {UserControlType = null, Notification = "CloseDialog" });
        }
    }
}
