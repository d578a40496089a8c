/*
 * Waits for a customer's first interaction and passes it on to the matching activity. A product
 * barcode starts shopping. Payment barcodes, stored value card swipes and fingerprints go to the
 * stored value activity when the payment client has account management. Focus empties the cart and
 * subscribes to the devices, and Unfocus detaches from the same instances, so the two must be
 * called in pairs. The barcode and card handlers raise Completed whatever branch they take; the
 * fingerprint handler raises it only when it forwards.
 */
using System;
using Service.CreditHandler;
using Service.Device;
using Service.Session;
using Service.ShoppingCart;

namespace Ui.Kiosk
{
	public class IdleActivity : IIdleActivity
	{
		IBarcodeScanner barcodeScanner;
		ICreditHandlerService creditHandler;
		IDeviceService deviceService;
		IFingerprintScanner fingerprintScanner;
		IMagneticStripeReader magneticStripeReader;
		ISessionService sessionService;
		IShoppingCartService shoppingCartService;

		public event EventHandler Completed;

		public bool IsCompleted { get; set; }
		public bool IsFocused { get; private set; }
		public bool HasTimer => false;

		public IdleActivity(ISessionService sessionService, IDeviceService deviceService, ICreditHandlerService creditHandler, IShoppingCartService shoppingCartService)
		{
			this.sessionService = sessionService;
			this.deviceService = deviceService;
			this.creditHandler = creditHandler;
			this.shoppingCartService = shoppingCartService;

			IsCompleted = true;
		}

		public void Focus()
		{
			logger.Info("IdleActivity - Attaching BCS/MSR to Idle Activity");
			IsFocused = true;
			IsCompleted = false;

			// Each time the idle screen gains focus, the cart starts empty.
			shoppingCartService.EmptyCart();

			barcodeScanner = deviceService.GetDevice<IBarcodeScanner>();
			barcodeScanner.BarcodeScanned += BarcodeScanner_BarcodeScanned;

			magneticStripeReader = deviceService.GetDevice<IMagneticStripeReader>();
			magneticStripeReader.CardRead += MagneticStripeReader_MagstripeScanned;

			fingerprintScanner = deviceService.GetDevice<IFingerprintScanner>();
			fingerprintScanner.FingerprintScanned += FingerprintScanner_FingerprintScanned;
			// When the payment client is the concrete type with its own CardSwiped event, those
			// swipes go through the same handler as the card reader.
			if (creditHandler.Client is CastlesPay)
				(creditHandler.Client as CastlesPay).CardSwiped += MagneticStripeReader_MagstripeScanned;
		}

		public void Unfocus()
		{
			logger.Info("Detatching BCS/MSR from Idle Activity");
			IsFocused = false;
			IsCompleted = true;

			barcodeScanner.BarcodeScanned -= BarcodeScanner_BarcodeScanned;
			magneticStripeReader.CardRead -= MagneticStripeReader_MagstripeScanned;
			fingerprintScanner.FingerprintScanned -= FingerprintScanner_FingerprintScanned;
			if (creditHandler.Client is CastlesPay)
				(creditHandler.Client as CastlesPay).CardSwiped -= MagneticStripeReader_MagstripeScanned;
		}

		void MagneticStripeReader_MagstripeScanned(object sender, CardData e)
		{
			// Called ahead of the CardType check below.
			creditHandler.GetCardDataType(e);
			if (creditHandler.Client.HasAccountManagement() && e.CardType == CardType.StoredValueCard)
			{
				logger.Info("IdleActivity - MSR Swipe read - Stored Value card swipe");
				sessionService.GetActivity<IStoredValueActivity>(true).MagneticStripeReader_MagstripeScanned(this, e);
			}
			else
			{
				// Any other swipe is not forwarded; with that client type ClearCardSwipe is
				// called, and Completed is still raised.
				if(creditHandler.Client is CastlesPay)
					(creditHandler.Client as CastlesPay).ClearCardSwipe();
			}
			Completed?.Invoke(this, EventArgs.Empty);
		}

		void BarcodeScanner_BarcodeScanned(object sender, string barcode)
		{
			// A payment barcode is forwarded only with account management; otherwise it is
			// ignored, though Completed is still raised below.
			if (creditHandler.IsBarcodePayment(barcode))
			{
				if (creditHandler.Client.HasAccountManagement())
				{
					logger.Info("IdleActivity - Payment Barcode Scan - move to StoredValue");
					sessionService.GetActivity<IStoredValueActivity>(true).BarcodeScanner_BarcodeScanned(this, barcode);
				}
			}
			else
			{
				logger.Info("IdleActivity - Barcode Scan - starting new ShoppingActivity");

				// Non-payment barcodes go to the new shopping activity, which does its own product
				// lookup and reports an invalid barcode when nothing matches.
				IShoppingActivity activity = sessionService.GetActivity<IShoppingActivity>(true);
				activity.BarcodeScanner_BarcodeScanned(activity, barcode);
			}
			Completed?.Invoke(this, EventArgs.Empty);
		}

		void FingerprintScanner_FingerprintScanned(object sender, FingerprintData fingerprintData)
		{
			// Without account management the scan is ignored and Completed is not raised.
			if (creditHandler.Client.HasAccountManagement())
			{
				logger.Info("IdleActivity FingerprintScanned - Fingerprint Scan Detected");
				IStoredValueActivity storedValueActivity = sessionService.GetActivity<IStoredValueActivity>(true);
				storedValueActivity.FingerPrintScanner_FingerPrintScanned(this, fingerprintData);
				Completed?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Complete()
		{
			IsCompleted = true;
		}

		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
	}
}
