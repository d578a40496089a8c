/*
 * Offers up to four preset stored-value reload amounts and passes the chosen one to the
 * present-card step. Each slot holds three bound values: the raw configured token, its currency
 * text and a visibility. LoadAmounts fills the slots from a comma-separated list; the constructor
 * uses "5,10,25,50", and each ViewLoaded replaces these with the configured list. AddCredit
 * resolves AddCreditPresentCardViewModel from the service container, gives it the parsed amount
 * and InfoTransaction, and then sends the message that shows the present-card control. Cancel goes
 * back to the user account control.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NLog;
using System.Windows;
using System.Windows.Input;
using Service.Language;
using Service.Configuration;
using Service.Configuration.Enums;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;


namespace Ui.Kiosk
{
    public class AddCreditViewModel : ObservableObject
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public ICommand CancelCommand { get; private set; }

        public ICommand AddCreditCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }

        /// <summary>
        /// Slot 1 of four. Text holds the currency form shown to the user, and Amount keeps the
        /// configured token as written.
        /// </summary>
        private string addCredit1Text;
        public string AddCredit1Text
        {
            get { return addCredit1Text; }
            set
            {
                addCredit1Text = value;
                OnPropertyChanged(nameof(AddCredit1Text));
            }
        }
        private Visibility addCredit1Visibility;
        public Visibility AddCredit1Visibility
        {
            get { return addCredit1Visibility; }
            set
            {
                addCredit1Visibility = value;
                OnPropertyChanged(nameof(AddCredit1Visibility));
            }
        }
        private string addCredit1Amount;
        public string AddCredit1Amount
        {
            get { return addCredit1Amount; }
            set
            {
                addCredit1Amount = value;
                OnPropertyChanged(nameof(AddCredit1Amount));
            }
        }
        private string addCredit2Text;
        public string AddCredit2Text
        {
            get { return addCredit2Text; }
            set
            {
                addCredit2Text = value;
                OnPropertyChanged(nameof(AddCredit2Text));
            }
        }
        private Visibility addCredit2Visibility;
        public Visibility AddCredit2Visibility
        {
            get { return addCredit2Visibility; }
            set
            {
                addCredit2Visibility = value;
                OnPropertyChanged(nameof(AddCredit2Visibility));
            }
        }
        private string addCredit2Amount;
        public string AddCredit2Amount
        {
            get { return addCredit2Amount; }
            set
            {
                addCredit2Amount = value;
                OnPropertyChanged(nameof(AddCredit2Amount));
            }
        }
        private string addCredit3Text;
        public string AddCredit3Text
        {
            get { return addCredit3Text; }
            set
            {
                addCredit3Text = value;
                OnPropertyChanged(nameof(AddCredit3Text));
            }
        }
        private Visibility addCredit3Visibility;
        public Visibility AddCredit3Visibility
        {
            get { return addCredit3Visibility; }
            set
            {
                addCredit3Visibility = value;
                OnPropertyChanged(nameof(AddCredit3Visibility));
            }
        }
        private string addCredit3Amount;
        public string AddCredit3Amount
        {
            get { return addCredit3Amount; }
            set
            {
                addCredit3Amount = value;
                OnPropertyChanged(nameof(AddCredit3Amount));
            }
        }
        private string addCredit4Text;
        public string AddCredit4Text
        {
            get { return addCredit4Text; }
            set
            {
                addCredit4Text = value;
                OnPropertyChanged(nameof(AddCredit4Text));
            }
        }
        private Visibility addCredit4Visibility;
        public Visibility AddCredit4Visibility
        {
            get { return addCredit4Visibility; }
            set
            {
                addCredit4Visibility = value;
                OnPropertyChanged(nameof(AddCredit4Visibility));
            }
        }
        private string addCredit4Amount;
        public string AddCredit4Amount
        {
            get { return addCredit4Amount; }
            set
            {
                addCredit4Amount = value;
                OnPropertyChanged(nameof(AddCredit4Amount));
            }
        }


        /// <summary>
        /// Carried through to the present-card view model in AddCredit.
        /// </summary>
        public TransactionData InfoTransaction { get; set; }

        private string _svAddCreditText;
        public string SVAddCreditText
        {
            get { return _svAddCreditText; }
            set { _svAddCreditText = value; OnPropertyChanged(nameof(SVAddCreditText)); }
        }

        private string _cancelText;
        public string CancelText
        {
            get { return _cancelText; }
            set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); }
        }

        private ILanguageService languageService;
        private IConfigurationService configurationService;

        public AddCreditViewModel(ILanguageService languageService, IConfigurationService configurationService)
        {
            this.languageService = languageService;
            this.configurationService = configurationService;
            CancelCommand = new RelayCommand(Cancel);
            AddCreditCommand = new RelayCommand<string>(AddCredit);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);

            // Defaults fill the slots before the configuration is read, and they stay in place if
            // that setting is empty.
            LoadAmounts("5,10,25,50");
        }


        private void ViewLoaded()
        {
            // The setting is read again on every load, so a change shows up the next time the view
            // opens.
            LoadAmounts(configurationService.GetValue(SettingNames.CREDITHANDLER_CREDITHANDLERCCRELOADAMOUNTS));

            SVAddCreditText = languageService.GetValue("STORED_VALUE_ADD_CREDIT");
            CancelText = languageService.GetValue("CANCEL");
        }

        private void LoadAmounts(string amountsSetting)
        {
            // For a null or empty setting, every slot keeps its current values and visibility.
            if(!string.IsNullOrEmpty(amountsSetting))
            {
                // Trim only affects the ends of the whole string; each token is parsed with
                // decimal's default number style, which allows surrounding spaces. For example,
                // "5, 10,abc" shows slot 1 as 5 and slot 2 as 10 (its Amount keeps " 10"), hides
                // slot 3 because "abc" fails to parse, hides slot 4 because there are only three
                // tokens, and ignores anything past four.
                var amounts = amountsSetting.Trim().Split(',');
                // Split always returns at least one element, so a parse failure is the only thing
                // that hides slot 1.
                if (amounts.Length >= 1 && decimal.TryParse(amounts[0], out decimal amount1))
                {
                    AddCredit1Amount = amounts[0];
                    AddCredit1Text = amount1.ToString("c");
                    AddCredit1Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the slot's layout space, and the slot's Text and Amount keep
                    // their earlier values.
                    AddCredit1Visibility = Visibility.Hidden;
                }
                if (amounts.Length >= 2 && decimal.TryParse(amounts[1], out decimal amount2))
                {
                    AddCredit2Amount = amounts[1];
                    AddCredit2Text = amount2.ToString("c");
                    AddCredit2Visibility = Visibility.Visible;
                }
                else
                {
                    AddCredit2Visibility = Visibility.Hidden;
                }
                if (amounts.Length >= 3 && decimal.TryParse(amounts[2], out decimal amount3))
                {
                    AddCredit3Amount = amounts[2];
                    AddCredit3Text = amount3.ToString("c");
                    AddCredit3Visibility = Visibility.Visible;
                }
                else
                {
                    AddCredit3Visibility = Visibility.Hidden;
                }
                if (amounts.Length >= 4 && decimal.TryParse(amounts[3], out decimal amount4))
                {
                    AddCredit4Amount = amounts[3];
                    AddCredit4Text = amount4.ToString("c");
                    AddCredit4Visibility = Visibility.Visible;
                }
                else
                {
                    AddCredit4Visibility = Visibility.Hidden;
                }
            }
        }

        public void Cancel()
        {
            // Returns to the account control with a 10000 ms dialog timeout.
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(UserAccountControl),
                DialogTimeout = new DialogTimeoutMessage()
                {
                    Timeout = 10000
                },
                Notification = "StoredValueManageAccount"
            });
        }

        public void AddCredit(string amount)
        {
            // The amount and transaction are set on the instance the container returns before the
            // message shows the control, because that view model's ViewLoaded reads them.
            var viewModel = App.Current.Services.GetService<AddCreditPresentCardViewModel>();
            // decimal.Parse uses the current culture and throws FormatException on a token that
            // does not parse.
            viewModel.SetAmount(decimal.Parse(amount));
            viewModel.InfoTransaction = InfoTransaction;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage()
            {
                UserControlType = typeof(AddCreditPresentCardControl),
                Notification = "AddCreditSwipeCard"
            });
        }
    }
}
