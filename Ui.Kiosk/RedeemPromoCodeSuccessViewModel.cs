/*
 * View model for a kiosk dialog that reports a redeemed promo code. It fills a localized message
 * with the credit formatted as currency, and OK asks the stored-value activity for its info. The
 * message is built in two places: when SetRedeemedCredit is called, and again each time the view
 * loads from the stored RedeemedCredit. ViewLoaded must run before OK, because StoredValueActivity
 * is only fetched there.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Service.Alert;
using Service.Language;
using Service.Session;

namespace Ui.Kiosk
{
	internal class RedeemPromoCodeSuccessViewModel : ObservableObject
	{
		private string redeemPromoCodeSuccessText;
		private string _okText;
		private decimal RedeemedCredit;
		private IStoredValueActivity StoredValueActivity;
		private ISessionService sessionService;
		private ILanguageService languageService;

		public ICommand OkCommand { get; }
		public ICommand ViewLoadedCommand { get; private set; }
		public ICommand ViewUnloadedCommand { get; private set; }

		public string RedeemPromoCodeSuccessText
		{
			get { return redeemPromoCodeSuccessText; }
			set
			{
				redeemPromoCodeSuccessText = value;
				OnPropertyChanged("RedeemPromoCodeSuccessText");
			}
		}
		public string OKText
		{
			get { return _okText; }
			set
			{
				_okText = value;
				OnPropertyChanged("OKText");
			}
		}

		public RedeemPromoCodeSuccessViewModel(ISessionService session, ILanguageService lngSvc)
		{
			sessionService = session;
			languageService = lngSvc;
			OkCommand = new RelayCommand<object>(Ok);
			ViewLoadedCommand = new RelayCommand(ViewLoaded);
			ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
		}
		private void ViewLoaded()
		{
			this.StoredValueActivity = sessionService.GetActivity<IStoredValueActivity>(true);
			// If SetRedeemedCredit was never called, RedeemedCredit is still 0 here, so the
			// message shows zero formatted as currency in the current culture.
			RedeemPromoCodeSuccessText = string.Format(languageService.GetValue("REDEEM_PROMO_CODE_SUCCESS"), RedeemedCredit.ToString("c"));
			OKText = languageService.GetValue("OK");
		}

		private void ViewUnloaded()
		{

		}

		public void SetRedeemedCredit(decimal redeemedCredit)
		{
			RedeemedCredit = redeemedCredit;
			RedeemPromoCodeSuccessText = string.Format(languageService.GetValue("REDEEM_PROMO_CODE_SUCCESS"), redeemedCredit.ToString("c"));
		}

		private void Ok(object obj)
		{
			// This relies on ViewLoaded having assigned StoredValueActivity first.
			this.StoredValueActivity.GetInfo(true);
		}
	}
}
