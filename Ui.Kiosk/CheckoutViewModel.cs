/*
 * Drives the kiosk checkout screen: when the view loads it reads the cart total and the current
 * checkout activity, then either starts a card checkout at once or shows buttons that let the
 * customer choose card or cash. The three visibility properties for Cancel, Checkout and Cash
 * start from the state set by resetButtons and are changed only by Loaded, so every Loaded must be
 * paired with an Unloaded that resets them. The card checkout runs on a background task, and the
 * card-read errors it raises are pushed back onto the UI thread as a dialog message. Cash
 * checkout, Cancel and the stored-card login hand control to other screens through
 * WeakReferenceMessenger.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Service.Device;
using Service.Session;
using Service.ShoppingCart;
using Service.CreditHandler;

namespace Ui.Kiosk
{
    public class CheckoutViewModel : ObservableObject
    {
        private ShoppingCartTotal totals;
        private Visibility cancelCheckoutVisibility;
        private Visibility checkoutVisibility;
        private Visibility cashCheckoutVisibility;
        private Visibility shoppingWithStoredCardVisibility;

        private string checkoutText;
        private string totalText;
        private string checkoutMsgText;
        private string cancelText;
        private string useCashText;
        private string shoppingWithStoredCardText;
        private string insertText;
        private string tapText;
        private string swipeText;

        private readonly ISessionService sessionService;
        private readonly ICreditHandlerService creditHandlerService;
        /// <summary>
        /// Not readonly because Loaded fetches it again on every load; Cancel, Checkout,
        /// CashCheckout and Unloaded all use it and so expect Loaded to have run first.
        /// </summary>
        private ICheckoutActivity checkoutActivity;
        private readonly IShoppingCartService shoppingCartService;
        private readonly Service.Configuration.IConfigurationService configurationService;
        private readonly Service.Language.ILanguageService languageService;

        public ICommand CheckoutCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand CashCheckoutCommand { get; set; }

        public ICommand ShoppingWithStoredCardCommand { get; set; }

        public ICommand ViewLoadedCommand { get; private set; }

        public ICommand ViewUnloadedCommand { get; private set; }

        public ShoppingCartTotal Totals
        {
            get => totals;
            set
            {
                totals = value;
                OnPropertyChanged(nameof(Totals));
            }
        }

        public Visibility CancelCheckoutVisibility
        {
            get => cancelCheckoutVisibility;
            set
            {
                cancelCheckoutVisibility = value;
                OnPropertyChanged(nameof(CancelCheckoutVisibility));
            }
        }

        public Visibility CheckoutVisibility
        {
            get => checkoutVisibility;
            set
            {
                checkoutVisibility = value;
                OnPropertyChanged(nameof(CheckoutVisibility));
            }
        }

        public Visibility CashCheckoutVisibility
        {
            get => cashCheckoutVisibility;
            set
            {
                cashCheckoutVisibility = value;
                OnPropertyChanged(nameof(CashCheckoutVisibility));
            }
        }

        public Visibility ShoppingWithStoredCardVisibility
        {
            get => shoppingWithStoredCardVisibility;
            set
            {
                shoppingWithStoredCardVisibility = value;
                OnPropertyChanged(nameof(ShoppingWithStoredCardVisibility));
            }
        }

        public string CheckoutText
        {
            get => checkoutText;
            set
            {
                checkoutText = value;
                OnPropertyChanged(nameof(CheckoutText));
            }
        }

        public string TotalText
        {
            get => totalText;
            set
            {
                totalText = value;
                OnPropertyChanged(nameof(TotalText));
            }
        }

        public string CheckoutMsgText
        {
            get => checkoutMsgText;
            set
            {
                checkoutMsgText = value;
                OnPropertyChanged(nameof(CheckoutMsgText));
            }
        }

        public string CancelText
        {
            get => cancelText;
            set
            {
                cancelText = value;
                OnPropertyChanged(nameof(CancelText));
            }
        }

        public string PayWithCashText
        {
            get => useCashText;
            set
            {
                useCashText = value;
                OnPropertyChanged(nameof(PayWithCashText));
            }
        }

        public string ShoppingWithStoredCardText
        {
            get => shoppingWithStoredCardText;
            set
            {
                shoppingWithStoredCardText = value;
                OnPropertyChanged(nameof(ShoppingWithStoredCardText));
            }
        }

        public string InsertText
        {
            get => insertText;
            set
            {
                insertText = value;
                OnPropertyChanged(nameof(InsertText));
            }
        }

        public string TapText
        {
            get => tapText;
            set
            {
                tapText = value;
                OnPropertyChanged(nameof(TapText));
            }
        }

        public string SwipeText
        {
            get => swipeText;
            set
            {
                swipeText = value;
                OnPropertyChanged(nameof(SwipeText));
            }
        }

        /// <summary>
        /// resetButtons runs here so the first Loaded starts from Cancel visible and Checkout and
        /// Cash hidden, the same state Unloaded restores.
        /// </summary>
        public CheckoutViewModel(
        ISessionService sessionService
        , ICreditHandlerService creditHandlerService
        , IShoppingCartService shoppingCartService
        , Service.Language.ILanguageService languageService
        , Service.Configuration.IConfigurationService configuration)
        {
            this.sessionService = sessionService;
            this.creditHandlerService = creditHandlerService;
            this.shoppingCartService = shoppingCartService;
            this.languageService = languageService;
            this.configurationService = configuration;

            CheckoutCommand = new RelayCommand(Checkout);
            CancelCommand = new RelayCommand(Cancel);
            CashCheckoutCommand = new RelayCommand(CashCheckout);
            ShoppingWithStoredCardCommand = new RelayCommand(ShoppingWithStoredCard);
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);

            resetButtons();
        }

        private void Loaded()
        {
            // The total is read before any branch below, and CashCheckout later reuses this same
            // snapshot for its free-item test.
            Totals = shoppingCartService.GetShoppingCartTotal();

            checkoutActivity = sessionService.GetActivity<ICheckoutActivity>(true);
            // Subscribed before either Checkout() call below, so a card-read error raised by a
            // checkout started automatically still reaches the handler.
            checkoutActivity.CardReadError += CheckoutActivity_CardReadError;

            // Example: a 12.50 total on a device-driven client with cash allowed shows Checkout
            // and Cash and hides Cancel; with cash not allowed it starts the card checkout at
            // once; a 0.00 total skips to the else branch and checks out without showing any
            // choice.
            if (Totals.Total > decimal.Zero)
            {
                if (creditHandlerService.Client.DeviceDriven())
                {
                    if (configurationService.GetValue(Service.Configuration.Enums.SettingNames.CREDITHANDLER_ALLOWCASHCHECKOUT, false))
                    {
                        CancelCheckoutVisibility = Visibility.Hidden;
                        CheckoutVisibility = Visibility.Visible;
                        CashCheckoutVisibility = Visibility.Visible;
                    }
                    else
                    {
                        // No choice is offered, so the buttons stay as resetButtons left them:
                        // Cancel visible, Checkout and Cash hidden.
                        Checkout();
                    }
                }
                else
                {
                    if (configurationService.GetValue(Service.Configuration.Enums.SettingNames.CREDITHANDLER_ALLOWCASHCHECKOUT, false))
                    {
                        // On a client that is not device-driven the Checkout button stays hidden,
                        // so only Cancel and, when allowed, Cash are offered.
                        CashCheckoutVisibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                // A total of zero or below starts checkout immediately, whatever the client type
                // or cash setting.
                Checkout();
            }

            // The stored-card login option needs both one of these two client types and the
            // STOREDVALUECARD_CHECKOUT_BY_LOGIN setting; every other case collapses it so it takes
            // no layout space.
            if (creditHandlerService.Client is VeCashCard || creditHandlerService.Client is Demo)
            {
                if (configurationService.GetValue(Service.Configuration.Enums.SettingNames.STOREDVALUECARD_CHECKOUT_BY_LOGIN, false))
                {
                    ShoppingWithStoredCardVisibility = Visibility.Visible;
                }
                else
                {
                    ShoppingWithStoredCardVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                ShoppingWithStoredCardVisibility = Visibility.Collapsed;
            }

            // translations
            CancelText = languageService.GetValue("CANCEL");
            TotalText = languageService.GetValue("TOTAL");
            PayWithCashText = languageService.GetValue("PAY_WITH_CASH");
            CheckoutText = languageService.GetValue("CHECKOUT");
            CheckoutMsgText = languageService.GetValue("CHECKOUT_MESSAGE");
            ShoppingWithStoredCardText = "OR LOGIN TO YOUR ACCOUNT TO PAY";
            InsertText = languageService.GetValue("INSERT");
            TapText = languageService.GetValue("TAP");
            SwipeText = languageService.GetValue("SWIPE");
        }

        private void CheckoutActivity_CardReadError(object sender, CardReadErrorTypes e)
        {
            // Checkout() runs on a thread-pool task, so this event can arrive off the UI thread;
            // Invoke runs the dialog setup on the dispatcher and blocks the raising thread until
            // it has finished.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Show pop-over error message and return to checkout page
                var viewModel = App.Current.Services.GetService<DialogMessageViewModel>();
                // The error's enum name doubles as the translation key; the fixed fallback text is
                // used only when the lookup returns null, not when it returns an empty string.
                viewModel.DialogMessage = languageService.GetValue(e.ToString()) ?? "Unknown Card Read Error";
                // ReturnType is read by DialogMessageViewModel when its timeout fires, which sends
                // the kiosk back to the checkout screen after the 3000 ms error dialog.
                viewModel.ReturnType = typeof(CheckoutControl);
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
                {
                    UserControlType = typeof(DialogMessageControl),
                    DialogTimeout = new DialogTimeoutMessage()
                    {
                        Timeout = 3000
                    },
                    Notification = "CardReadError"
                });
            });
        }

        private void Unloaded()
        {
            // Removing the handler stops the activity from raising dialogs through this view model
            // after the view is gone; resetting the buttons lets the next Loaded, which sets them
            // only in some branches, start from the default state.
            checkoutActivity.CardReadError -= CheckoutActivity_CardReadError;
            resetButtons();
        }

        private void resetButtons()
        {
            CancelCheckoutVisibility = Visibility.Visible;
            CheckoutVisibility = Visibility.Hidden;
            CashCheckoutVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Completes the checkout activity with a null result, then sends a CancelCheckout
        /// notification that leaves this screen.
        /// </summary>
        private void Cancel()
        {
            // Terminates current checkout activity
            sessionService.Complete(checkoutActivity, null);
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                Notification = "CancelCheckout"
            });
        }

        private void Checkout()
        {
            // checkoutActivity.Checkout() runs on the thread pool, so this method returns at once
            // and the UI thread stays responsive while the card transaction is in progress.
            Task.Factory.StartNew(() =>
            {
                checkoutActivity.Checkout();
            });
        }

        private void CashCheckout()
        {
            ICashCheckoutActivity cashCheckoutActivity = sessionService.GetActivity<ICashCheckoutActivity>(true);

            // The transaction is read from the card checkout activity and handed to the cash
            // activity before the card activity is completed, so the order of these two lines
            // matters.
            cashCheckoutActivity.BeginTransaction(checkoutActivity.Transaction);
            sessionService.Complete(checkoutActivity, null);

            // Free Item(s), bypass Cash Checkout
            if (Totals.Total - Totals.TieredDiscount == decimal.Zero)
            {
                cashCheckoutActivity.Checkout();
                return;
            }

            // The cash screen opens as a dialog whose timeout message, named CashCheckout, is set
            // to 60000 ms.
            DialogWindowMessage msg = new DialogWindowMessage()
            {
                UserControlType = typeof(CashCheckoutControl),
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Name = "CashCheckout",
                    Timeout = 60000, // 60 sec to wait for CashCheckout response
                    Notification = "CashCheckout"
                }
            };

            WeakReferenceMessenger.Default.Send(msg);
        }

        private void ShoppingWithStoredCard()
        {
            LogInAccountViewModel logInAccountViewModel = App.Current.Services.GetService<LogInAccountViewModel>();
            // The flag is set on the login view model before its dialog is requested, so the login
            // screen is already in checkout mode when it opens.
            logInAccountViewModel.isCheckout = true;

            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
               UserControlType = typeof(LogInAccountControl),
               Notification = "UserAccount"
            });
        }
    }
}
