/*
 * Backs the dialog shown when a checkout cannot be covered by the stored-value balance, offering
 * the account screen or a return to the cart. The view fires ViewLoadedCommand to fill the
 * localized texts and ViewUnloadedCommand to drop Transaction. Between those two, a caller sets
 * Transaction so that MyAccount can carry its stored-value details into the session's stored-value
 * activity. EditCart only signals the dialog host through the messenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class CheckoutFailureInsufficientFundsViewModel: ObservableObject
    {
        private string _insufficientFundsMessage;
        private string _myAccountText;
        private string _editCartText;

        private readonly ISessionService sessionService;
        private readonly ICreditHandlerService creditHandlerService;
        private readonly ILanguageService languageService;
        public ICommand MyAccountCommand { get; private set; }
        public ICommand EditCartCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public string InsufficientFundsMessage
        {
            get => _insufficientFundsMessage;
            set
            {
                _insufficientFundsMessage = value;
                OnPropertyChanged(nameof(InsufficientFundsMessage));
            }
        }

        public string MyAccountText
        {
            get => _myAccountText;
            set
            {
                _myAccountText = value;
                OnPropertyChanged(nameof(MyAccountText));
            }
        }

        public string EditCartText
        {
            get => _editCartText;
            set
            {
                _editCartText = value;
                OnPropertyChanged(nameof(EditCartText));
            }
        }

        /// <summary>
        /// Set from outside before the user picks My Account. ViewUnloaded resets it to null, so it
        /// only holds for one showing of the dialog.
        /// </summary>
        public TransactionData Transaction { get; set; }

        public CheckoutFailureInsufficientFundsViewModel(
            ISessionService sessionService,
            ICreditHandlerService creditHandlerService,
            ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            this.creditHandlerService = creditHandlerService;
            languageService = lngSvc;

            MyAccountCommand = new RelayCommand<object>(MyAccount);
            EditCartCommand = new RelayCommand<object>(EditCart);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewUnloaded()
        {
            Transaction = null;
        }

        private void ViewLoaded()
        {
            var storedValueName = creditHandlerService.GetStoredValueName();
            // The resource string is a format with three arguments: {0} and {2} get line breaks
            // and {1} gets the stored value name from the credit handler.
            InsufficientFundsMessage = string.Format(languageService.GetValue("CHECKOUT_INSUFFICENT_FUNDS"),
                Environment.NewLine, storedValueName, Environment.NewLine);
            MyAccountText = languageService.GetValue("MY_ACCOUNT");
            EditCartText = languageService.GetValue("EDIT_CART");
        }

        private void MyAccount(object obj)
        {
            IStoredValueActivity activity = sessionService.GetActivity<IStoredValueActivity>(true);
            // A fresh transaction with TransactionType None is built instead of reusing
            // Transaction, and only its stored-value data is passed across through
            // CopyStoredValue.
            TransactionData transactionData = new TransactionData
            {
                TransactionType = DataModel.TransactionType.None
            };
            transactionData.CopyStoredValue(Transaction);
            activity.SetTransaction(transactionData);

            // Runs after SetTransaction, so the activity already holds the new transaction when
            // GetInfo is called.
            activity.GetInfo(true);
        }

        private void EditCart(object obj)
        {
            // No UserControlType is set; only the "EditCart" notification goes out, and the
            // receiver decides what to show.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                Notification = "EditCart"
            });
        }
    }
}
