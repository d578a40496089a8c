/*
 * Shows the entered registration for a last check and moves the screen between a confirm state and
 * a processing state by toggling the Visibility properties the view binds to. The user-info view
 * model supplies the registration, card message and card number before this screen is shown.
 * ViewLoaded fetches the session's registration activity, loads localized labels and resets the
 * screen to the confirm state. NextCommand runs Submit, which switches to the processing state. OK
 * and Cancel both complete the session activity and close the registration dialog, while Previous
 * hands the registration back to the user-info view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.Language;
using Service.Session;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class SVCConfirmationViewModel : ObservableObject
    {
        #region Properties

        private string _bannerMessage;
        private string _finshedMessage;
        private string _cardMessage;
        private string _cardNumber;
        /// <summary>
        /// Panel and button-group visibilities; ViewLoaded and Submit each set all six, so no state
        /// from an earlier visit carries over.
        /// </summary>
        private Visibility _confirmVisible;
        private Visibility _processingVisible;
        private Visibility _completedVisible;
        private Visibility _okVisible;
        private Visibility _cancelPrevVisible;
        private Visibility _submitVisible;
        /// <summary>
        /// Set by SVCUserInfoViewModel.Next; Submit reads it without a null check, so it has to be
        /// assigned before NextCommand runs.
        /// </summary>
        private SVCRegistration _registration;
        private string _cardNumberText;
        private string _securityCodeText;
        private string _nameText;
        private string _passwordText;
        private string _processingText;
        private string _cancelText;
        private string _goBackText;
        private string _okText;
        private string _submitText;

        public ICommand OKCommand { get; private set; }
        public ICommand NextCommand { get; private set; }
        public ICommand PreviousCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public string BannerMessage { get => _bannerMessage; set { _bannerMessage = value; OnPropertyChanged(nameof(BannerMessage)); } }
        public string FinshedMessage { get => _finshedMessage; set { _finshedMessage = value; OnPropertyChanged(nameof(FinshedMessage)); } }
        public string CardMessage { get => _cardMessage; set { _cardMessage = value; OnPropertyChanged(nameof(CardMessage)); } }
        public string CardNumber { get => _cardNumber; set { _cardNumber = value; OnPropertyChanged(nameof(CardNumber)); } }
        public Visibility ConfirmVisible { get => _confirmVisible; set { _confirmVisible = value; OnPropertyChanged(nameof(ConfirmVisible)); } }
        public Visibility ProcessingVisible { get => _processingVisible; set { _processingVisible = value; OnPropertyChanged(nameof(ProcessingVisible)); } }
        public Visibility CompletedVisible { get => _completedVisible; set { _completedVisible = value; OnPropertyChanged(nameof(CompletedVisible)); } }
        public Visibility OKVisible { get => _okVisible; set { _okVisible = value; OnPropertyChanged(nameof(OKVisible)); } }
        public Visibility CancelPrevVisible { get => _cancelPrevVisible; set { _cancelPrevVisible = value; OnPropertyChanged(nameof(CancelPrevVisible)); } }
        public Visibility SubmitVisible { get => _submitVisible; set { _submitVisible = value; OnPropertyChanged(nameof(SubmitVisible)); } }
        public SVCRegistration Registration { get => _registration; set { _registration = value; OnPropertyChanged(nameof(Registration)); } }
        public string CardNumberText { get => _cardNumberText; set { _cardNumberText = value; OnPropertyChanged(nameof(CardNumberText)); } }
        public string SecurityCodeText { get => _securityCodeText; set { _securityCodeText = value; OnPropertyChanged(nameof(SecurityCodeText)); } }
        public string NameText { get => _nameText; set { _nameText = value; OnPropertyChanged(nameof(NameText)); } }
        public string PasswordText { get => _passwordText; set { _passwordText = value; OnPropertyChanged(nameof(PasswordText)); } }
        public string ProcessingText { get => _processingText; set { _processingText = value; OnPropertyChanged(nameof(ProcessingText)); } }
        public string CancelText { get => _cancelText; set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); } }
        public string GoBackText { get => _goBackText; set { _goBackText = value; OnPropertyChanged(nameof(GoBackText)); } }
        public string OKText { get => _okText; set { _okText = value; OnPropertyChanged(nameof(OKText)); } }
        public string SubmitText { get => _submitText; set { _submitText = value; OnPropertyChanged(nameof(SubmitText)); } }

        #endregion Properties

        #region Declarations

        ISVCRegistrationActivity svcRegistrationActivity;
        ISessionService sessionService;
        ILanguageService languageService;

        #endregion Declarations

        #region Constructor

        /// <summary>
        /// NextCommand is wired to Submit here rather than to a navigation method.
        /// </summary>
        public SVCConfirmationViewModel(ISessionService session, ILanguageService lngSvc)
        {
            OKCommand = new RelayCommand(OK);
            NextCommand = new RelayCommand(Submit);
            PreviousCommand = new RelayCommand(Previous);
            CancelCommand = new RelayCommand(Cancel);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
            sessionService = session;
            languageService = lngSvc;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Puts the screen back into the confirm state on every load; the name and password labels
        /// get a trailing colon added here rather than in the localized text.
        /// </summary>
        private void ViewLoaded()
        {
            BannerMessage = languageService.GetValue("REGISTRATION_CONFIRM_INFO");
            CardNumberText = languageService.GetValue("CARD_LABEL");
            SecurityCodeText = languageService.GetValue("SECURITYCODE_LABEL");
            NameText = languageService.GetValue("NAME") + ":";
            PasswordText = languageService.GetValue("PASSWORD") + ":";
            ProcessingText = languageService.GetValue("PROCESSING");
            CancelText = languageService.GetValue("CANCEL");
            GoBackText = languageService.GetValue("GO_BACK");
            OKText = languageService.GetValue("OK");
            SubmitText = languageService.GetValue("SUBMIT");
            // Fetched on each load so that Cancel and OK complete the activity that is current in
            // the session.
            svcRegistrationActivity = sessionService.GetActivity<ISVCRegistrationActivity>(true);
            ConfirmVisible = Visibility.Visible;
            ProcessingVisible = Visibility.Collapsed;
            CompletedVisible = Visibility.Collapsed;
            OKVisible = Visibility.Collapsed;
            CancelPrevVisible = Visibility.Visible;
            SubmitVisible = Visibility.Visible;
        }

        private void ViewUnloaded()
        {
        }

        /// <summary>
        /// Hides the confirm panel and every button while showing the processing panel, so none of
        /// the screen's buttons can be pressed during the wait.
        /// </summary>
        private async void Submit()
        {
            ConfirmVisible = Visibility.Collapsed;
            ProcessingVisible = Visibility.Visible;
            CompletedVisible = Visibility.Collapsed;
            BannerMessage = string.Empty;
            CancelPrevVisible = Visibility.Collapsed;
            SubmitVisible = Visibility.Collapsed;
            OKVisible = Visibility.Collapsed;
            // The registration's AccountName holds either an account name or an email address;
            // e.g. AccountName "abc" with EmailIsAccountName false gives accountName "abc" and an
            // empty email, and with the flag true the two are swapped.
            string accountName = Registration.EmailIsAccountName ? string.Empty : Registration.AccountName;
            string email = Registration.EmailIsAccountName ? Registration.AccountName : string.Empty;
            // The processing panel stays visible through this one-second wait.
            await Task.Delay(1000);
        }

        /// <summary>
        /// OK reuses Cancel, so the finishing button ends the activity and closes the dialog the
        /// same way.
        /// </summary>
        private void OK()
        {
            Cancel();
        }

        /// <summary>
        /// Stores the registration on the user-info view model so its next load restores the
        /// entered fields in place of whatever it held.
        /// </summary>
        private void Previous()
        {
            App.Current.Services.GetService<SVCUserInfoViewModel>().PrevRegistration = Registration;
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
