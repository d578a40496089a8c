/*
 * View model for a dialog that asks whether to remove an item from the shopping cart. The opener
 * sets SelectedProduct before the view loads. Loading builds the localized question from the
 * product's name and fills the button texts. Yes closes the dialog through the messenger and then
 * removes the product from the cart, while No only closes it. Unloading clears the message so a
 * reused instance does not briefly show the previous product.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Service.Alert;
using Service.Configuration;
using Service.Language;
using Service.ShoppingCart;

namespace Ui.Kiosk
{
	public class RemoveProductConfirmationViewModel : ObservableObject
	{
		private string _yesText;
		private string _noText;
		private string _productName;
		private string _removeProductMessage;

		private IShoppingCartService shoppingCartService;
		private ILanguageService languageService;

		public ICommand YesCommand { get; private set; }
		public ICommand NoCommand { get; private set; }

		public ICommand ViewLoadedCommand { get; set; }
		public ICommand ViewUnloadedCommand { get; set; }

		/// <summary>
		/// Set by whoever opens the dialog, before the view loads. ViewLoaded tolerates null, but
		/// Yes does not.
		/// </summary>
		public ShoppingCartItem SelectedProduct { get; set; }

		public string ProductName
		{
			get { return _productName; }
			set
			{
				_productName = value;
				OnPropertyChanged("ProductName");
			}
		}

		public string RemoveProductMessage
		{
			get { return _removeProductMessage; }
			set
			{
				_removeProductMessage = value;
				OnPropertyChanged("RemoveProductMessage");
			}
		}

		public string YesText
		{
			get { return _yesText; }
			set
			{
				_yesText = value;
				OnPropertyChanged("YesText");
			}
		}

		public string NoText
		{
			get { return _noText; }
			set
			{
				_noText = value;
				OnPropertyChanged("NoText");
			}
		}


		public RemoveProductConfirmationViewModel(IShoppingCartService shoppingCartService, ILanguageService lngSvc)
		{
			this.shoppingCartService = shoppingCartService;
			languageService = lngSvc;
			YesCommand = new RelayCommand(Yes);
			NoCommand = new RelayCommand(No);

			ViewLoadedCommand = new RelayCommand(ViewLoaded);
			ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
		}

		private void ViewLoaded()
		{
			if (SelectedProduct != null)
			{
				RemoveProductMessage = string.Format(languageService.GetValue("REMOVE_PRODUCT_CONFIRMATION"), SelectedProduct.Product.Name);
			}
			YesText = languageService.GetValue("YES");
			// An application resource named "NO", when present, supplies the language key for the
			// No button. Otherwise the literal key "NO" is used.
			string noKey = Application.Current.Resources["NO"] != null ? Application.Current.Resources["NO"].ToString() : "NO";
			NoText = languageService.GetValue(noKey);
		}

		private void ViewUnloaded()
		{
			RemoveProductMessage = string.Empty;
		}

		private void Yes()
		{
			CloseDialogue();
			// The dialog is closed before the removal. SelectedProduct must be set by now, because
			// its Product is read here.
			shoppingCartService.RemoveItem(SelectedProduct.Product, false);
		}

		private void No()
		{
			CloseDialogue();
		}

		private void CloseDialogue()
		{
			// Broadcasts a "Close" notification with no control type to every DialogWindowMessage
			// recipient registered on the default weak-reference messenger.
			WeakReferenceMessenger.Default.Send<DialogWindowMessage>(new DialogWindowMessage() { UserControlType = null, Notification = "Close" });
		}
	}
}
