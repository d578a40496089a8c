using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Service.Alert;
using Service.Configuration;
using Service.CreditHandler;
using Service.Language;
using Service.Session;

namespace Ui.Kiosk
{
    /// <summary>
    /// Promo code entry. A code arrives as on-screen keyboard text or as a scanned barcode, and OK
    /// starts the redemption and switches to the processing dialog.
    /// </summary>
    public class RedeemPromoCodeViewModel : ObservableObject
	{
		private string promoCode;

		private string _redeemPromoCodeText;
		private string _okText;
		private string _cancelText;

		private ILanguageService languageService;
		private ISessionService sessionService;
		private IStoredValueRedeemPromoActivity storedValueRedeemPromoActivity;

		private string SelectedTextBox = string.Empty;
		private string SelectedTextBoxText = string.Empty;
		private PropertyInfo[] propertyInfos;

		public ICommand OkCommand { get; set; }
		public ICommand CancelCommand { get; set; }
		public ICommand ViewLoadedCommand { get; set; }
		public ICommand ViewUnloadedCommand { get; set; }

		public string PromoCode
		{
			get { return promoCode; }
			set
			{
				promoCode = value;
				OnPropertyChanged("PromoCode");
			}
		}
		public TransactionData InfoTransaction { get; set; }
		public string RedeemPromoCodeText
		{
			get { return _redeemPromoCodeText; }
			set
			{
				_redeemPromoCodeText = value;
				OnPropertyChanged("RedeemPromoCodeText");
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
		public string CancelText
		{
			get { return _cancelText; }
			set
			{
				_cancelText = value;
				OnPropertyChanged("CancelText");
			}
		}


		public RedeemPromoCodeViewModel(ISessionService sessionService, ILanguageService lngSvc)
		{
			this.sessionService = sessionService;
			languageService = lngSvc;

			CancelCommand = new RelayCommand(Cancel);
			OkCommand = new RelayCommand(Ok);
			ViewLoadedCommand = new RelayCommand(ViewLoaded);
			ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
			// Public instance properties are cached once, so keyboard text box names can be
			// matched to them case-insensitively.
			propertyInfos = typeof(RedeemPromoCodeViewModel).GetProperties(BindingFlags.Public | BindingFlags.Instance);
		}
		private void ViewLoaded()
		{
			// Each load starts with an empty code.
			PromoCode = string.Empty;
			storedValueRedeemPromoActivity = sessionService.GetActivity<IStoredValueRedeemPromoActivity>(true);
			// InfoTransaction must be set before the view loads, because it is handed to the
			// activity here.
			storedValueRedeemPromoActivity.SetInfoTransaction(InfoTransaction);
			storedValueRedeemPromoActivity.BarcodeScanned += StoredValueRedeemPromoActivity_BarcodeScanned;
			RedeemPromoCodeText = languageService.GetValue("REDEEM_PROMO_CODE");
			OKText = languageService.GetValue("OK");
			CancelText = languageService.GetValue("CANCEL");
			// WeakReferenceMessenger throws if the same recipient registers twice for one message
			// type, so any earlier registration is removed first.
			WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
			WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
			{
				KeyboardMessage(m);
			});
			KeyboardViewModel keyboardViewModel = App.Current.Services.GetService<KeyboardViewModel>();
			// "PromoCode" must match this class's property name; keyboard input is written back by
			// that name. The keyboard opens with an empty box.
			keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage();
			keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.InputScope = "Default";
			keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard.TextBoxName = "PromoCode";
			keyboardViewModel.isEmptyTextboxAsDefault = true;
		}
		private void ViewUnloaded()
		{
			storedValueRedeemPromoActivity.BarcodeScanned -= StoredValueRedeemPromoActivity_BarcodeScanned;
			WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
		}
		private void KeyboardMessage(KeyboardWindowMessage m)
		{
			SelectedTextBox = m.TextBoxName;
			TextBoxNameUpdate();
			if (m.isKeyboardOpen)
			{
				SelectedTextBoxText = m.AllUserEntry;
				// Writes the keyboard text into the public property named by TextBoxName, on the
				// instance resolved from the container.
				typeof(RedeemPromoCodeViewModel).GetProperty(SelectedTextBox).SetValue(App.Current.Services.GetService<RedeemPromoCodeViewModel>(), SelectedTextBoxText);
			}
		}
		private void TextBoxNameUpdate()
		{
			// GetProperty is case-sensitive, so the name is replaced by the property's exact
			// spelling. For example, "promocode" becomes "PromoCode".
			for (int i = 0; i < propertyInfos.Length; i++)
			{
				if (SelectedTextBox.ToUpper() == propertyInfos[i].Name.ToUpper())
				{
					SelectedTextBox = propertyInfos[i].Name;
				}
			}
		}
		private void StoredValueRedeemPromoActivity_BarcodeScanned(object sender, string promoCode)
		{
			PromoCode = promoCode;
			// A scan submits at once, without an OK press.
			Ok();
		}

		private void Ok()
		{
			// A null or empty code does nothing and leaves the dialog unchanged.
			if (!string.IsNullOrEmpty(PromoCode))
			{
				System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					// Invoke marshals the call onto the UI thread when it comes from the scanner
					// event.
					storedValueRedeemPromoActivity.Redeem(PromoCode);
					WeakReferenceMessenger.Default.Send<DialogWindowMessage>(new DialogWindowMessage()
					{
						UserControlType = typeof(RedeemPromoCodeProcessingControl),
						Notification = "RedeemPromoCodeProcessing"
					});
				}));
			}
		}

		private void Cancel()
		{
			// Ends the redeem activity and returns to the account screen.
			sessionService.Complete(storedValueRedeemPromoActivity, null);
			WeakReferenceMessenger.Default.Send<DialogWindowMessage>(new DialogWindowMessage() { UserControlType = typeof(UserAccountControl), DialogTimeout = new DialogTimeoutMessage() { Timeout = 10000 }, Notification = "StoredValueManage" });
		}
	}
}
