/*
 * Displays the localized promo code redemption failure text, with a Back action that returns to
 * the promo code entry screen. It registers for no messages, so ViewUnloaded has nothing to undo.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.Language;
using System.Windows.Input;

namespace Ui.Kiosk
{
    class RedeemPromoCodeFailureViewModel : ObservableObject
    {
        private string _redeemCodeFailureText;
        private string _backText;
        private ILanguageService languageService;
        public ICommand BackCommand { get; set; }
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        public string RedeemCodeFailureText
        {
            get { return _redeemCodeFailureText; }
            set
            {
                _redeemCodeFailureText = value;
                OnPropertyChanged("RedeemCodeFailureText");
            }
        }
        public string BackText
        {
            get { return _backText; }
            set
            {
                _backText = value;
                OnPropertyChanged("BackText");
            }
        }
        public RedeemPromoCodeFailureViewModel(ILanguageService lngSvc)
        {
            languageService = lngSvc;
            BackCommand = new RelayCommand(Back);
            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }
        private void ViewLoaded()
        {
            RedeemCodeFailureText = languageService.GetValue("REDEEM_PROMO_CODE_FAILURE");
            BackText = languageService.GetValue("BACK");
        }

        private void ViewUnloaded()
        {
        }
        /// <summary>
        /// Sends a dialog message for RedeemPromoCodeControl with no timeout attached.
        /// </summary>
        private void Back()
        {
            WeakReferenceMessenger.Default.Send(new DialogWindowMessage { UserControlType = typeof(RedeemPromoCodeControl), Notification = "RedeemPromoCode" });
        }
    }
}
