/*
 * Waits for a stored-value card swipe at the start of registration and forwards the card's
 * identifying digits to the card-info step. ViewLoaded takes the session's registration activity
 * and subscribes to its CardSwiped event, and ViewUnloaded removes that handler. A swipe whose
 * track data lacks the expected markers or spacing replaces the start message with an invalid-card
 * message. A usable swipe sets the prefix and last three digits on the card-info view model and
 * asks the dialog host to show the card-info control; Cancel completes the activity and closes the
 * dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Service.CreditHandler;
using Service.Device;
using Service.Language;
using Service.Session;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class SVCSwipeCardViewModel : ObservableObject
    {
        #region Properties

        private string _startMessage;
        private string _cardPrefix;
        private string _cardLast4;
        private string _cancelText;

        public ICommand CancelCommand { get; private set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }

        public string StartMessage { get => _startMessage; set { _startMessage = value; OnPropertyChanged(nameof(StartMessage)); } }
        public string CardPrefix { get => _cardPrefix; set { _cardPrefix = value; OnPropertyChanged(nameof(CardPrefix)); } }
        public string CardLast4 { get => _cardLast4; set { _cardLast4 = value; OnPropertyChanged(nameof(CardLast4)); } }
        public string CancelText { get => _cancelText; set { _cancelText = value; OnPropertyChanged(nameof(CancelText)); } }

        #endregion Properties

        #region Declarations
        Logger logger = LogManager.GetCurrentClassLogger();
        ICreditHandlerService creditHandler;
        ISVCRegistrationActivity svcRegistrationActivity;
        IDeviceService deviceService;
        ISessionService sessionService;
        System.Timers.Timer CompletedTimer;
        ILanguageService languageService;
        int CurrentStep = 1;
        string cardNumber;
        #endregion Declarations

        #region Constructor

        public SVCSwipeCardViewModel(IDeviceService devSvc, ISessionService session, ILanguageService lngSvc)
        {
            deviceService = devSvc;
            sessionService = session;
            languageService = lngSvc;
            CancelCommand = new RelayCommand(Cancel);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        #endregion Constructor

        #region Methods

        private void ViewLoaded()
        {
            svcRegistrationActivity = sessionService.GetActivity<ISVCRegistrationActivity>(true);
            svcRegistrationActivity.CardSwiped += SvcRegistrationActivity_CardSwiped;
            StartMessage = languageService.GetValue("SWIPE_STORED_VALUE_CARD_TO_BEGIN");
            CancelText = languageService.GetValue("CANCEL");
        }

        private void ViewUnloaded()
        {
            // Pairs with the subscription in ViewLoaded; it relies on ViewLoaded having set
            // svcRegistrationActivity first.
            svcRegistrationActivity.CardSwiped -= SvcRegistrationActivity_CardSwiped;
        }

        private void Cancel()
        {
            sessionService.Complete(svcRegistrationActivity);
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage
            {
                UserControlType = null,
                Notification = "CloseSVCRegistration"
            });
        }

        private void SvcRegistrationActivity_CardSwiped(object sender, string e)
        {
            // The card's prefix (4 digits after ';') and last 3 digits (before '=') must be in the track
            if (string.IsNullOrEmpty(e) || e.IndexOf('=') - 3 < e.IndexOf(';') + 5)
            {
                // The check needs the '=' at least eight characters after the ';'. A missing '='
                // gives -4 on the left, which is below the right side's minimum of 4, so such
                // tracks are always rejected.
                cardNumber = string.Empty;
                // The localized text is used as a format string with Environment.NewLine as its
                // first argument.
                StartMessage = string.Format(languageService.GetValue("INVALID_CARD_DETECTED"), Environment.NewLine);
                return;
            }
            SVCCardInfoViewModel cardInfoViewModel = App.Current.Services.GetService<SVCCardInfoViewModel>();
            // E.g. track ";12345678=" has ';' at 0 and '=' at 9, so 6 >= 5 passes and gives prefix
            // "1234" and last three "678"; if ';' is absent IndexOf returns -1 and the prefix is
            // read from the start of the string.
            cardInfoViewModel.CardPrefix = e.Substring(e.IndexOf(';') + 1, 4);
            cardInfoViewModel.CardLast3 = e.Substring(e.IndexOf('=') - 3, 3);
            // Only the message send goes through the application dispatcher's Invoke, so the
            // dialog switch runs on the UI thread whichever thread raised CardSwiped.
            Application.Current.Dispatcher.Invoke(delegate
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage
                {
                    UserControlType = typeof(SVCCardInfoControl),
                    Notification = "GetCardNumbers"
                });
            });
        }

        #endregion Methods
    }
}
