/*
 * Shows a processing message while a stored-value promo code is redeemed, then moves to the
 * success or failure screen when the redeem activity reports back. ViewLoaded gets the activity
 * from the session and subscribes to its success and failure events. ViewUnloaded must follow it,
 * because it unsubscribes from the same stored activity. A dialog timeout is handled like a
 * failure.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.CreditHandler;
using Service.Language;
using Service.Session;
using System;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class RedeemPromoCodeProcessingViewModel : ObservableObject
    {
        private ISessionService sessionService;
        private ICreditHandlerService creditHandlerService;
        /// <summary>
        /// Kept from ViewLoaded so ViewUnloaded detaches its handlers from the same instance it
        /// attached them to.
        /// </summary>
        IStoredValueRedeemPromoActivity redeemPromoActivity;
        private ILanguageService languageService;
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        private string _redeemPromoCodeProcessingText;
        public string RedeemPromoCodeProcessingText
        {
            get { return _redeemPromoCodeProcessingText; }
            set
            {
                _redeemPromoCodeProcessingText = value;
                OnPropertyChanged("RedeemPromoCodeProcessingText");
            }
        }
        public RedeemPromoCodeProcessingViewModel(ISessionService sessionService, ICreditHandlerService creditHandlerService, Service.Language.ILanguageService lngSvc)
        {
            this.sessionService = sessionService;
            this.creditHandlerService = creditHandlerService;
            languageService = lngSvc;    
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }

        private void ViewLoaded()
        {
            redeemPromoActivity = sessionService.GetActivity<IStoredValueRedeemPromoActivity>(true);
            redeemPromoActivity.RedeemPromoSuccess += RedeemPromoActivity_RedeemPromoSuccess;
            redeemPromoActivity.RedeemPromoFailure += RedeemPromoActivity_RedeemPromoFailure;
            
            WeakReferenceMessenger.Default.Register<DialogTimeoutMessage>(this, (r, m) =>
            {
                DialogueTimedOut(m);
            });

            var storedValueName = creditHandlerService.GetStoredValueName();
            // The stored value name from the credit handler fills the localized processing
            // template.
            RedeemPromoCodeProcessingText = string.Format(languageService.GetValue("REDEEM_PROMO_CODE_PROCESSING"), storedValueName);
        }

        private void ViewUnloaded()
        {
            redeemPromoActivity.RedeemPromoSuccess -= RedeemPromoActivity_RedeemPromoSuccess;
            redeemPromoActivity.RedeemPromoFailure -= RedeemPromoActivity_RedeemPromoFailure;

            WeakReferenceMessenger.Default.Unregister<DialogTimeoutMessage>(this);
        }

        /// <summary>
        /// Switches screens through Dispatcher.Invoke, so the UI change runs on the UI thread
        /// whatever thread raises the event. The transaction data is not used here.
        /// </summary>
        private void RedeemPromoActivity_RedeemPromoFailure(object sender, TransactionData e)
        {
            App.Current.Dispatcher.Invoke(delegate
            {                
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = typeof(RedeemPromoCodeFailureControl), Notification = "RedeemPromoCodeFailure" });
            });
        }

        private void RedeemPromoActivity_RedeemPromoSuccess(object sender, TransactionData e)
        {
            App.Current.Dispatcher.Invoke(delegate
            {
                var viewModel = App.Current.Services.GetService<RedeemPromoCodeSuccessViewModel>();
                // A null Redeemed_Credit attribute falls back to "0.00", so the success screen
                // shows zero. The credit is set before the dialog message, so the success view has
                // it when it loads.
                viewModel.SetRedeemedCredit(decimal.Parse(e.StoredValueInfo.Attributes["Redeemed_Credit"] ?? "0.00"));
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = typeof(RedeemPromoCodeSuccessControl), Notification = "RedeemPromoCodeSuccess" });
            });
        }

        /// <summary>
        /// A timeout leads to the same failure screen as a failure event; no timeout path leads to
        /// success.
        /// </summary>
        private void DialogueTimedOut(DialogTimeoutMessage msg)
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                WeakReferenceMessenger.Default.Send(new DialogWindowMessage() { UserControlType = typeof(RedeemPromoCodeFailureControl), Notification = "RedeemPromoCodeFailure" });
            });
        }
    }
}
