/*
 * Collects the stored-value card's number and security code during registration, in one of two
 * layouts chosen by configuration. One layout has a single full-number field. The other is an
 * auto-fill layout where the swipe screen supplies the first four and last three digits and the
 * user types only the middle. Focus events from the view drive per-field validation on the shared
 * SVCRegistration, and a passing card-number validation builds the private cardNumber string that
 * Next hands on. Next passes that number and the registration to the user-info view model and asks
 * the dialog host for its control; Cancel completes the session activity and closes the dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;
using Service.Session;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class SVCCardInfoViewModel : ObservableObject
    {
        #region Properties

        private string _bannerMessage;
        private string _instructions;
        /// <summary>
        /// Filled in by the swipe-card view model from the track data before this view is shown;
        /// together with the last three digits it frames the typed middle digits in auto-fill mode.
        /// </summary>
        private string _cardPrefix;
        private string _cardLast3;
        /// <summary>
        /// These two are set as opposites in ViewLoaded, so exactly one card-number layout is
        /// visible for a given auto-fill setting.
        /// </summary>
        private Visibility _cardFullVisible;
        private Visibility _cardAutoVisible;
        private bool _isFullNumberFocused;
        private bool _isAutoNumberFocused;
        private SVCRegistration _registration;
        /// <summary>
        /// Set by the user-info screen's Previous and cleared on unload; when present at load,
        /// ViewLoaded reuses it instead of starting a new registration.
        /// </summary>
        private SVCRegistration _prevRegistration;
        private string _cancelText;
        private string _nextText;

        public ICommand NextCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand GotFocusCommand { get; private set; }
        public ICommand LostFocusCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public string BannerMessage { get => _bannerMessage; set { _bannerMessage = value; OnPropertyChanged(nameof(BannerMessage)); } }
        public string Instructions { get => _instructions; set { _instructions = value; OnPropertyChanged(nameof(Instructions)); } }
        public string CardPrefix { get => _cardPrefix; set { _cardPrefix = value; OnPropertyChanged(nameof(CardPrefix)); } }
        public string CardLast3 { get => _cardLast3; set { _cardLast3 = value; OnPropertyChanged(nameof(CardLast3)); } }
        public Visibility CardFullVisible { get => _cardFullVisible; set { _cardFullVisible = value; OnPropertyChanged(nameof(CardFullVisible)); } }
        public Visibility CardAutoVisible { get => _cardAutoVisible; set { _cardAutoVisible = value; OnPropertyChanged(nameof(CardAutoVisible)); } }
        public bool IsFullNumberFocused { get => _isFullNumberFocused; set { _isFullNumberFocused = value; OnPropertyChanged(nameof(IsFullNumberFocused)); } }
        public bool IsAutoNumberFocused { get => _isAutoNumberFocused; set { _isAutoNumberFocused = value; OnPropertyChanged(nameof(IsAutoNumberFocused)); } }
        public SVCRegistration Registration { get => _registration; set { _registration = value; OnPropertyChanged(nameof(Registration)); } }
        public SVCRegistration PrevRegistration { get => _prevRegistration; set { _prevRegistration = value; OnPropertyChanged(nameof(PrevRegistration)); } }
        public string CancelText { get => _cancelText; set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); } }
        public string NextText { get => _nextText; set { _nextText = value; OnPropertyChanged(nameof(NextText)); } }

        #endregion Properties

        #region Declarations

        ISVCRegistrationActivity svcRegistrationActivity;
        ISessionService sessionService;
        ILanguageService languageService;
        IConfigurationService configurationService;
        /// <summary>
        /// Digits-only card number built in LostFocus; it is emptied whenever the latest
        /// card-number validation fails, and Next does nothing while it is empty.
        /// </summary>
        string cardNumber;
        #endregion Declarations

        #region Constructor

        public SVCCardInfoViewModel(ISessionService session, ILanguageService lngSvc, IConfigurationService configurationService)
        {
            NextCommand = new RelayCommand(Next);
            CancelCommand = new RelayCommand(Cancel);
            GotFocusCommand = new RelayCommand<string>(GotFocus);
            LostFocusCommand = new RelayCommand<string>(LostFocus);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            sessionService = session;
            PrevRegistration = null;
            languageService = lngSvc;
            this.configurationService = configurationService;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Fetches the session's registration activity, reads the auto-fill setting (passing true
        /// as the default to the lookup) and loads the localized texts, then either restores
        /// PrevRegistration or starts a blank registration with an empty card number. When
        /// restoring, cardNumber keeps the value built before leaving, so the number need not be
        /// typed again.
        /// </summary>
        private async void ViewLoaded()
        {
            IsAutoNumberFocused = false;
            IsFullNumberFocused = false;
            svcRegistrationActivity = sessionService.GetActivity<ISVCRegistrationActivity>(true);
            var autoFill = configurationService.GetValue(SettingNames.CREDITHANDLER_USAT_CARDREGISTRATIONAUTOFILL, true);
            CardFullVisible = (autoFill ? Visibility.Collapsed : Visibility.Visible);
            CardAutoVisible = (autoFill ? Visibility.Visible : Visibility.Collapsed);
            BannerMessage = languageService.GetValue("FILL_IN_CARD_NUMBER_AND_SECURITY_CODE");
            Instructions = (autoFill ? languageService.GetValue("CARD_REGISTRATION_INSTRUCTIONS_AUTO") : languageService.GetValue("CARD_REGISTRATION_INSTRUCTIONS"));
            CancelText = languageService.GetValue("CANCEL");
            NextText = languageService.GetValue("NEXT");
            if (PrevRegistration != null)
            {
                Registration = PrevRegistration;
            }
            else
            {
                cardNumber = string.Empty;
                Registration = new SVCRegistration();
            }
            // Both focus flags were cleared at the top; after this 250 ms pause the flag for the
            // visible field is set, moving focus there once the view has loaded.
            await Task.Delay(250);
            IsAutoNumberFocused = autoFill;
            IsFullNumberFocused = !autoFill;
        }

        /// <summary>
        /// Clearing here means the next load starts a fresh registration unless the user-info
        /// screen sets PrevRegistration again before it.
        /// </summary>
        private void ViewUnloaded()
        {
            PrevRegistration = null;
        }

        /// <summary>
        /// value is the field name passed as the command parameter; that field is cleared on the
        /// registration when it gains focus.
        /// </summary>
        private async void GotFocus(string value)
        {
            Registration.ClearField(value);
            await Task.Delay(250);
        }

        private void LostFocus(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value == "CardNumberFull")
                {
                    // Reset first so a failed validation leaves no stale number for Next to send
                    // on.
                    cardNumber = string.Empty;
                    if (Registration.Validate(value) == 0)
                    {
                        // Keeps digits only and caps the result at 19; e.g. "1234-5678 9012 3456"
                        // becomes "1234567890123456".
                        cardNumber = new string(Registration.CardNumberFull.Where(char.IsDigit).ToArray());
                        if (cardNumber.Length > 19)
                        {
                            cardNumber = cardNumber.Substring(0, 19);
                        }
                    }
                }
                else if (value == "CardNumberAuto")
                {
                    cardNumber = string.Empty;
                    if (Registration.Validate(value) == 0)
                    {
                        // The typed middle keeps digits only, capped at 12, and is then framed by
                        // the swiped prefix and last three; e.g. prefix "1234", typed "56 78 90"
                        // and last three "678" give "1234567890678".
                        string middleDigits = new string(Registration.CardNumberAuto.Where(char.IsDigit).ToArray());
                        if (middleDigits.Length > 12)
                        {
                            middleDigits = middleDigits.Substring(0, 12);
                        }
                        cardNumber = CardPrefix + middleDigits + CardLast3;
                    }
                }
                else
                {
                    // Any other field name is validated only for its on-screen state; the result
                    // does not change cardNumber.
                    Registration.Validate(value);
                }
            }
        }

        private void Next()
        {
            // Proceeds only with a card number from a passing LostFocus and a passing
            // security-code check, where a Validate result of 0 counts as success; otherwise the
            // screen stays as it is and shows no extra message.
            if (!string.IsNullOrEmpty(cardNumber) && Registration.Validate("CSV") == 0)
            {
                // Hands the number and the same registration object to the user-info view model
                // before asking the dialog host to show its control.
                SVCUserInfoViewModel userInfoViewModel = App.Current.Services.GetService<SVCUserInfoViewModel>();
                userInfoViewModel.CardNumber = cardNumber;
                userInfoViewModel.Registration = Registration;
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(SVCUserInfoControl),
                    Notification = "GetUserInfo"
                });
            }
        }

        private void Cancel()
        {
            // Ends the registration activity in the session before the dialog host is told to
            // close.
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
