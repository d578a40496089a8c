/*
 * Drives the shopping screen. While focused, it turns product barcodes into cart items. Payment
 * input (card swipes, payment barcodes, identified fingerprints) goes to checkout when the cart
 * can check out, or to the stored value activity when the payment client has account management.
 * Focus subscribes to the devices and may start a contactless EMV session for the current cart
 * total; Unfocus detaches from the same instances and stops EMV. AddItem applies the temperature
 * lock and age restriction checks before anything reaches the cart, and Complete empties the cart.
 */
using System;
using System.Linq;
using System.Windows;
using DataModel;
using DataModel.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Device;
using Service.Fingerprint;
using Service.Session;
using Service.ShoppingCart;

namespace Ui.Kiosk
{
	public class ShoppingActivity : IShoppingActivity
	{
		IBarcodeScanner barcodeScanner;
		ICreditHandlerService creditHandler;
		IDeviceService deviceService;
		IEquipmentRepository equipmentRepository;
		IFingerprintScanner fingerprintScanner;
		IFingerprintService fingerprintService;
		ISessionService sessionService;
		IShoppingCartService shoppingCartService;
		
		IMagneticStripeReader magneticStripeReader;
		IConfigurationService configurationService;

		public event EventHandler Completed;
		public event EventHandler<CardReadErrorTypes> CardReadError;

		public bool IsCompleted { get; set; }
		public bool IsFocused { get; private set; }
		public bool HasTimer => true;
		public bool OperatorMenuLogin { get; set; }
		public bool isAgeRestrictionEnabled { get; set; }
		public ShoppingActivity(IEquipmentRepository equipmentRepository,
			ISessionService sessionService,
			IDeviceService deviceService,
			ICreditHandlerService creditHandler,
			IShoppingCartService shoppingCartService,
			IFingerprintService fingerprintService, 
			IConfigurationService configurationService)
		{
			this.sessionService = sessionService;
			this.creditHandler = creditHandler;
			this.deviceService = deviceService;
			this.shoppingCartService = shoppingCartService;
			this.equipmentRepository = equipmentRepository;
			this.fingerprintService = fingerprintService;
			this.configurationService = configurationService;
			IsCompleted = true;
		}

		public void Focus()
		{
			IsFocused = true;
			IsCompleted = false;

			logger.Info("ShoppingActivity Focus - Attaching BCS/MSR/FP");

			barcodeScanner = deviceService?.GetDevice<IBarcodeScanner>();
			barcodeScanner.BarcodeScanned += BarcodeScanner_BarcodeScanned;

			magneticStripeReader = deviceService?.GetDevice<IMagneticStripeReader>();
			magneticStripeReader.CardRead += MagneticStripeReader_MagstripeScanned;
			magneticStripeReader.CardReadError += MagneticStripeReader_CardReadError;

			fingerprintScanner = deviceService?.GetDevice<IFingerprintScanner>();
			fingerprintScanner.FingerprintScanned += FingerPrintScanner_FingerPrintScanned;

			// EMV starts only when the reader supports it and has NFC enabled and the credit
			// handler also reports NFC; the amount is the cart total at focus time.
			if (magneticStripeReader is IEmvReader && (magneticStripeReader as IEmvReader).IsNFCEnabled() && creditHandler.HasNFC())
			{
			var cartTotal = shoppingCartService.GetShoppingCartTotal();
            ((IEmvReader)magneticStripeReader).StartEmv(cartTotal.Total);
			}

			// Swipes reported by that concrete payment client go through the same handler as the
			// card reader.
			if (creditHandler.Client is Service.CreditHandler.CastlesPay)
				(creditHandler.Client as Service.CreditHandler.CastlesPay).CardSwiped += MagneticStripeReader_MagstripeScanned;
		}

		/// <summary>
		/// Re-raises card reader errors with this activity as the sender.
		/// </summary>
		void MagneticStripeReader_CardReadError(object sender, CardReadErrorTypes e) => CardReadError?.Invoke(this, e);

		/// <summary>
		/// IsCompleted is left unchanged here; in this class only Complete sets it.
		/// </summary>
		public void Unfocus()
		{
			IsFocused = false;

			logger.Info("ShoppingActivity Unfocus - Detaching BCS/MSR/FP");
			barcodeScanner.BarcodeScanned -= BarcodeScanner_BarcodeScanned;
			magneticStripeReader.CardRead -= MagneticStripeReader_MagstripeScanned;
			magneticStripeReader.CardReadError -= MagneticStripeReader_CardReadError;
			fingerprintScanner.FingerprintScanned -= FingerPrintScanner_FingerPrintScanned;
			if (creditHandler.Client is CastlesPay)
				(creditHandler.Client as CastlesPay).CardSwiped -= MagneticStripeReader_MagstripeScanned;

			//Always stop (not checkout) when leaving ShoppingActivity.
			if (magneticStripeReader is IEmvReader)
			{
				((IEmvReader)magneticStripeReader).StopEmv();
			}
		}

		void MagneticStripeReader_MagstripeScanned(object sender, CardData e)
		{
			sessionService.ActivityDetected(this, "ShoppingActivity OnActivity - MSR Swipe Read");
			// Watch for a checkout ready or stored value session, bypass transition to Checkout
			if (shoppingCartService.CanCheckout())
			{
				logger.Warn("ShoppingActivity - MagneticStripeReader detected card swipe, cart is eligible for checkout");
				sessionService.GetActivity<ICheckoutActivity>(true).MagneticStripeReader_MagstripeScanned(this, e);
			}
			else // For refunds or funds checks without a checkout ready cart
			{
				if (creditHandler.Client.HasAccountManagement())
				{
					logger.Warn("ShoppingActivity - MagneticStripeReader detected card swipe while unable to checkout - assuming account lookup");
					sessionService.GetActivity<IStoredValueActivity>(true).MagneticStripeReader_MagstripeScanned(this, e);
					Completed?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public void BarcodeScanner_BarcodeScanned(object sender, string barcode)
		{
			sessionService.ActivityDetected(this, "ShoppingActivity OnActivity - Barcode Scanned");
			// Any exception from lookup, cart or routing is logged and swallowed, so the scanner
			// event returns normally.
			try
			{
				// Watch for product barcode, abort if not to look for a payment barcode.
				Product product = GetProductByBarcode(barcode);

				// Product lookup comes first, so a code that matches a product is never treated as
				// payment.
				if (product != null)
				{
					logger.Info("ShoppingActivity - Product Barcode scanned successfully, " + product.Name + " - "
						+ barcode + " @ " + product.Price.ToString("c"));
					AddItem(product, barcode);
				}
				else if (creditHandler.IsBarcodePayment(barcode))
				{
					// Watch for a payment screen or stored value session, bypass transition to Payment
					if (shoppingCartService.CanCheckout())
					{
						logger.Info("ShoppingActivity BarcodeScanned - Payment Barcode detected, cart is eligible to checkout");
						sessionService.GetActivity<ICheckoutActivity>(true).BarcodeScanner_BarcodeScanned(this, barcode);
					}
					else
					{
						if (creditHandler.Client.HasAccountManagement())
						{
							logger.Info("ShoppingActivity BarcodeScanned - Payment Barcode scanned while unable to checkout - assuming account lookup");
							sessionService.GetActivity<IStoredValueActivity>(true).BarcodeScanner_BarcodeScanned(this, barcode);
							Completed?.Invoke(this, EventArgs.Empty);
						}
					}
				}
				else
				{
					string message = string.Format("ShoppingActivity BarcodeScanned - Invalid Barcode Scanned {0}", barcode);
					logger.Warn(message);

					// An unknown barcode raises an alert and also counts as activity.
					sessionService.ActivityAlert("InvalidBarcode", message);
					sessionService.ActivityDetected(this, message);
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex, "ShoppingActivity BarcodeScanned Error: An unhandled exception occurred while scanning barcodes");
			}
		}

		void FingerPrintScanner_FingerPrintScanned(object sender, FingerprintData fingerprintData)
		{
			try
			{
				sessionService.ActivityDetected(this, "StoredValueActivity FingerprintScanned");
				logger.Info("StoredValueActivity FingerprintScanned - Fingerprint scanned successfully, performing lookup");

				// A null result means no match; routing then follows the same
				// checkout-or-stored-value order as card swipes.
				if (fingerprintService.IdentifyFingerprint(fingerprintData.Fmd) != null)
				{
					if (shoppingCartService.CanCheckout())
					{
						logger.Warn("ShoppingActivity - FingerprintScanned and identified, cart is eligible for checkout");
						sessionService.GetActivity<ICheckoutActivity>(true).FingerPrintScanner_FingerPrintScanned(this, fingerprintData);
					}
					else
					{
						if (creditHandler.Client.HasAccountManagement())
						{
							logger.Warn("ShoppingActivity - FingerprintScanned while unable to checkout - assuming account lookup");
							sessionService.GetActivity<IStoredValueActivity>(true).FingerPrintScanner_FingerPrintScanned(this, fingerprintData);
							Completed?.Invoke(this, EventArgs.Empty);
						}
					}
				}
				else
				{
					sessionService.ActivityDetected(this, "StoredValueActivity - Fingerprint Lookup Failed");
					logger.Warn("StoredValueActivity FingerprintScanned - FingerprintScanned - Successful scan, lookup, match failed");
				}
			}
			catch (Exception e)
			{
				logger.Error(e, "StoredValueActivity FingerprintScanned - An unhandled exception has occurred");
			}
		}

		public Product GetProductByBarcode(string barcode)
		{
			Product product = null;
			try
			{
				// The first filter is a plain substring test that narrows the set before ToList.
				// The second removes spaces, splits on commas and needs an exact entry. E.g.
				// Barcodes "012345, 67890" with scan "1234" passes the first filter but not the
				// second, so no product is returned.
				product = equipmentRepository.GetProducts().Where(x => x.Barcodes.Contains(barcode)).ToList().Where(p =>
					p.Barcodes.Replace(" ", string.Empty).Split(',').Contains(barcode)
				).FirstOrDefault();
			}
			catch (Exception e)
			{
				// Errors are logged and null is returned, the same as when no product matches.
				logger.Error(e, "ShoppingActivity GetProductByBarcode - An unhandled exception has occurred");
			}

			return product;
		}

		public void AddItem(Product product, string scannedBarcode = null)
		{
			// Whether the age restriction PIN was already entered is read from the login view
			// model on each call.
			bool isAgeRestrictionPinSuccess = App.Current.Services.GetService<LogInViewModel>().isAgeRestrictionPinSuccess;
			sessionService.ActivityDetected(this, "ShoppingActivity AddItem - Added item (" + product?.Name + " x 1) to Cart");
			// The passed product may carry an outdated TempLock, so the repository copy's value is
			// copied over before the check.
			if (product.TempLock != equipmentRepository.GetProduct(product.Code).TempLock)
			{
				product.TempLock = equipmentRepository.GetProduct(product.Code).TempLock;
			}
			if (product.TempLock)
			{
				string message = string.Format("ShoppingActivity ProductTempLocked - Temperature Lock detected on {0} ({1}), cannot add to cart.", 
					product.Name, product.Area);
				sessionService.ActivityDetected("ProductTempLocked", message);
				logger.Error(message);

				// Instead of adding the locked product, RemoveAllItem is called for it.
				shoppingCartService.RemoveAllItem(product);
			}
			else if (product.Category.ToString() == configurationService.GetValue(SettingNames.AGERESTRICTION_CATEGORY))
			{
				// This reduces to: override setting true, or PIN not yet successful. Only with
				// override false and a successful PIN is the item added without the age prompt.
				if (configurationService.GetValue(SettingNames.AGERESTRICTION_PIN_OVERRIDE, true) || 
					(!configurationService.GetValue(SettingNames.AGERESTRICTION_PIN_OVERRIDE, true) && !isAgeRestrictionPinSuccess))
				{
					App.Current.Services.GetService<ShoppingCartViewModel>().AgeRestriction(product, scannedBarcode);
				}
				else
				{
					shoppingCartService.AddItem(product, scannedBarcode);
				}
			}
			else
			{
				shoppingCartService.AddItem(product, scannedBarcode);
			}
		}

		public void Complete()
		{
			// Completing discards the cart contents before setting the flag.
			shoppingCartService.EmptyCart();
			IsCompleted = true;
		}

		private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
	}
}
