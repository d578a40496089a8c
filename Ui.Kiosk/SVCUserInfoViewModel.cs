/*
 * Collects the new account's first name, last name, account name and password for stored-value
 * card registration, between the card-info and confirmation steps. The card-info view model sets
 * CardNumber and Registration before this view loads. ViewLoaded shows the number, loads localized
 * texts, restores PrevRegistration if the confirmation screen left one, and clears the password.
 * Focus commands clear or validate single fields on the shared SVCRegistration, and
 * PasswordChanged copies the PasswordBox text into it. Next passes the data to the confirmation
 * view model once all four fields validate; Previous hands the registration back to card info, and
 * Cancel completes the session activity and closes the dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Language;
using Service.Session;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ui.Kiosk
{
    public class SVCUserInfoViewModel : ObservableObject
    {
        #region Properties

        private string _bannerMessage;
        private string _cardMessage;
        private string _cardNumber;
        private string _passwordText;
        /// <summary>
        /// Gray normally and red after a failed password validation; reset to gray on load and
        /// whenever the password field gains focus.
        /// </summary>
        private Brush _passwordDescColor;
        private bool _isFirstNameFocused;
        private SVCRegistration _registration;
        private SVCRegistration _prevRegistration;
        private string _passwordMessageText;
        private string _cancelText;
        private string _goBackText;
        private string _nextText;

        public ICommand NextCommand { get; private set; }
        public ICommand PreviousCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand GotFocusCommand { get; private set; }
        public ICommand LostFocusCommand { get; private set; }
        public ICommand PasswordChangedCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public string BannerMessage { get => _bannerMessage; set { _bannerMessage = value; OnPropertyChanged(nameof(BannerMessage)); } }
        public string CardMessage { get => _cardMessage; set { _cardMessage = value; OnPropertyChanged(nameof(CardMessage)); } }
        public string CardNumber { get => _cardNumber; set { _cardNumber = value; OnPropertyChanged(nameof(CardNumber)); } }
        public string PasswordText { get => _passwordText; set { _passwordText = value; OnPropertyChanged(nameof(PasswordText)); } }
        public Brush PasswordDescColor { get => _passwordDescColor; set { _passwordDescColor = value; OnPropertyChanged(nameof(PasswordDescColor)); } }
        public bool IsFirstNameFocused { get => _isFirstNameFocused; set { _isFirstNameFocused = value; OnPropertyChanged(nameof(IsFirstNameFocused)); } }
        public SVCRegistration Registration { get => _registration; set { _registration = value; OnPropertyChanged(nameof(Registration)); } }
        /// <summary>
        /// Set by the confirmation screen's Previous and cleared on unload; when present at load it
        /// replaces Registration.
        /// </summary>
        public SVCRegistration PrevRegistration { get => _prevRegistration; set { _prevRegistration = value; OnPropertyChanged(nameof(PrevRegistration)); } }
        public string PasswordMessageText { get => _passwordMessageText; set { _passwordMessageText = value; OnPropertyChanged(nameof(PasswordMessageText)); } }
        public string CancelText { get => _cancelText; set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); } }
        public string GoBackText { get => _goBackText; set { _goBackText = value; OnPropertyChanged(nameof(GoBackText)); } }
        public string NextText { get => _nextText; set { _nextText = value; OnPropertyChanged(nameof(NextText)); } }

        #endregion Properties

        #region Declarations

        Logger logger = LogManager.GetCurrentClassLogger();
        ISVCRegistrationActivity svcRegistrationActivity;
        ISessionService sessionService;
        ILanguageService languageService;
        #endregion Declarations

        #region Constructor

        public SVCUserInfoViewModel(ISessionService session, ILanguageService lngSvc)
        {
            NextCommand = new RelayCommand(Next);
            PreviousCommand = new RelayCommand(Previous);
            CancelCommand = new RelayCommand(Cancel);
            GotFocusCommand = new RelayCommand<string>(GotFocus);
            LostFocusCommand = new RelayCommand<string>(LostFocus);
            PasswordChangedCommand = new RelayCommand<object>(PasswordChanged);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            sessionService = session;
            languageService = lngSvc;
            PrevRegistration = null;
        }

        #endregion Constructor

        #region Methods

        private async void ViewLoaded()
        {
            IsFirstNameFocused = false;
            svcRegistrationActivity = sessionService.GetActivity<ISVCRegistrationActivity>(true);
            BannerMessage = languageService.GetValue("ENTER_NEW_ACCOUNT_INFO");
            // Null and empty card numbers both become an empty message; otherwise the message is
            // the number as given.
            CardMessage = (string.IsNullOrEmpty(CardNumber) ? string.Empty : (CardNumber ?? ""));
            PasswordText = languageService.GetValue("PASSWORD") + ":";
            PasswordDescColor = Brushes.Gray;
            PasswordMessageText = languageService.GetValue("PASSWORD_REQUIREMENT");
            CancelText = languageService.GetValue("CANCEL");
            GoBackText = languageService.GetValue("GO_BACK");
            NextText = languageService.GetValue("NEXT");
            // Cleared at the top and set again here, so the first-name focus flag raises a change
            // on every load.
            IsFirstNameFocused = true;
            if (PrevRegistration != null)
            {
                Registration = PrevRegistration;
            }
            // Emptied on each load, including when a previous registration is restored, so the
            // password is typed again; Registration must be non-null by this point, set either by
            // the card-info step or from PrevRegistration.
            Registration.Password = string.Empty;
            await Task.Delay(250);
        }

        private void ViewUnloaded()
        {
            PrevRegistration = null;
        }

        private void GotFocus(string value)
        {
            // value names the focused field; the password field resets its label and colour
            // instead of clearing a registration field.
            if (value == "Password")
            {
                PasswordText = string.Empty;
                PasswordDescColor = Brushes.Gray;
            }
            else
            {
                Registration.ClearField(value);
            }
        }

        private async void LostFocus(string value)
        {
            if (value == "Password")
            {
                // A positive Validate result counts as a failure here; the label is emptied and
                // the colour turns red.
                if (Registration.Validate(value) > 0)
                {
                    PasswordText = string.Empty;
                    PasswordDescColor = Brushes.Red;
                }
            }
            else if (!string.IsNullOrEmpty(value))
            {
                Registration.Validate(value);
            }
            await Task.Delay(250);
        }

        /// <summary>
        /// The PasswordBox itself arrives as the command parameter because PasswordBox.Password is
        /// not a bindable dependency property; any other parameter type is ignored.
        /// </summary>
        private void PasswordChanged(object control)
        {
            if (control is PasswordBox)
            {
                PasswordBox passwordBox = control as PasswordBox;
                Registration.Password = passwordBox.Password;
            }
        }

        private void Next()
        {
            // All four Validate calls run before the sum is checked, so every field shows its
            // state at once; the step proceeds when the results sum to 0, e.g. results 0, 1, 0, 0
            // sum to 1 and block it.
            if (Registration.Validate("FirstName") + Registration.Validate("LastName") + Registration.Validate("AccountName") + Registration.Validate("Password") == 0)
            {
                SVCConfirmationViewModel confirmationViewModel = App.Current.Services.GetService<SVCConfirmationViewModel>();
                confirmationViewModel.Registration = Registration;
                confirmationViewModel.CardMessage = CardMessage;
                confirmationViewModel.CardNumber = CardNumber;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(SVCConfirmationControl),
                    Notification = "ViewConfirmation"
                });
            }
        }

        private void Previous()
        {
            // Saved before the GoBack message so the card-info screen's next load restores the
            // entered fields and keeps the card number it built.
            App.Current.Services.GetService<SVCCardInfoViewModel>().PrevRegistration = Registration;
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = typeof(SVCCardInfoControl),
                Notification = "GoBack"
            });
        }

        private void Cancel()
        {
            // Completes the activity fetched in ViewLoaded, then asks the dialog host to close by
            // sending a message with no control type.
            sessionService.Complete(svcRegistrationActivity);
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = null,
                Notification = "CloseSVCRegistration"
            });
        }

        #endregion Methods
    }
}
