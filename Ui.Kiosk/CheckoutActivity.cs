using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using DataModel;
using DataModel.Repositories;
using NLog;
using Service.Configuration;
using Service.CreditHandler;
using Service.Device;
using Service.Fingerprint;
using Service.Session;
using Service.ShoppingCart;
using Service.UdpMessage;

namespace Ui.Kiosk
{
	/// <summary>
	/// Runs a checkout while focused. It listens to the barcode, stripe, EMV and fingerprint
	/// devices, builds the Sale from the cart on the first accepted payment input, submits it to
	/// the credit handler, and reports the outcome through CheckoutSuccess, CheckoutFailed and
	/// Completed.
	/// </summary>
	public class CheckoutActivity : ICheckoutActivity
	{
		public event EventHandler<TransactionData> CheckoutFailed;

		private readonly object checkoutLock = new object();
		private event EventHandler<TransactionData> checkoutSuccess;
		/// <summary>
		/// Adding a success handler clears listenerTimeout and signals listenerRegister, which lets
		/// a Checkout that is waiting for a consumer submit at once. The shared lock keeps this
		/// from interleaving with the reset at the start of Checkout. Removing a handler signals
		/// nothing.
		/// </summary>
		public event EventHandler<TransactionData> CheckoutSuccess
		{
			add
			{
				lock (this.checkoutLock)
				{
					this.checkoutSuccess += value;
					this.listenerTimeout = false;
					this.listenerRegister.Set();
				}
			}
			remove
			{
				lock (this.checkoutLock)
				{
					this.checkoutSuccess -= value;
				}
			}
		}

		public event EventHandler<CardReadErrorTypes> CardReadError;
		public event EventHandler Completed;

		public TransactionData Transaction { get; set; }

		public bool IsFocused { get; private set; }
		public bool IsCompleted { get; set; }

		public bool HasTimer
		{
			get
			{
				return true;
			}
		}

		private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

		private const string ACTIVITY_NAME = "CheckoutActivity";

		/// <summary>
		/// Gates all payment inputs. It is true after construction and after Complete, and false
		/// from the first Checkout or CheckOutWithLogin onward, so later scans are only logged.
		/// </summary>
		private bool canCheckout = false;

		private IBarcodeScanner barcodeScanner = null;
		private IConfigurationService configuration;
		private ICreditHandlerService creditHandler = null;
		private IDeviceService deviceService = null;
		private IEquipmentRepository equipmentRepository;
		private IFingerprintService fingerprintService;
		private IFingerprintScanner fingerprintScanner = null;
		private ISessionService sessionService = null;
		private IShoppingCartService shoppingCartService = null;
		private IMagneticStripeReader magneticStripeReader = null;
		private IUdpMessageService udpMessageService;
		private AutoResetEvent listenerRegister;
		private bool listenerTimeout;

		public CheckoutActivity(IEquipmentRepository equipmentRepository, ISessionService sessionService, IDeviceService deviceService, ICreditHandlerService creditHandler,
			IShoppingCartService shoppingCartService, IUdpMessageService udpMessageService, IConfigurationService configuration, IFingerprintService fingerprintService)
		{
			this.sessionService = sessionService;
			this.creditHandler = creditHandler;
			this.deviceService = deviceService;
			this.shoppingCartService = shoppingCartService;
			this.udpMessageService = udpMessageService;
			this.configuration = configuration;
			this.equipmentRepository = equipmentRepository;
			this.fingerprintService = fingerprintService;

			this.canCheckout = true;
			// Starts completed with a fresh Charge transaction, the same state that Complete
			// restores.
			this.IsCompleted = true;
			this.Transaction = new TransactionData()
			{
				TransactionType = TransactionType.Charge,
			};

			this.listenerRegister = new AutoResetEvent(false);
			this.listenerTimeout = false;
		}

		public void Focus()
		{
			logger.Info($"CheckoutActivity Focus - Attaching BCS/MSR/FP");

			this.IsFocused = true;
			this.IsCompleted = false;

			// Attach The Barcode Scanner
			this.barcodeScanner = this.deviceService.GetDevice<IBarcodeScanner>();
			this.barcodeScanner.BarcodeScanned += this.BarcodeScanner_BarcodeScanned;

			// Attach The Magnetic Stripe Reader
			this.magneticStripeReader = this.deviceService?.GetDevice<IMagneticStripeReader>();
			this.magneticStripeReader.CardRead += this.MagneticStripeReader_MagstripeScanned;
			this.magneticStripeReader.CardReadError += this.MagneticStripeReader_CardReadError;

			// Find out if the device is an emv supported device so we can call the Begin function
			// If supported, we will use NFC, otherwise, we will just use the existing MS reader
			if (this.magneticStripeReader is IEmvReader)
			{
				if ((this.magneticStripeReader as IEmvReader).IsNFCEnabled() && creditHandler.HasNFC())
				{
					var cartTotal = this.shoppingCartService.GetShoppingCartTotal();
					(this.magneticStripeReader as IEmvReader).StartEmv(cartTotal.Total);
				}
			}

			// Attach The FP Scanner
			this.fingerprintScanner = this.deviceService?.GetDevice<IFingerprintScanner>();
			this.fingerprintScanner.FingerprintScanned += this.FingerPrintScanner_FingerPrintScanned;

			// Card swipes from this client go to the same handler as the stripe reader, so the
			// same Track2 and canCheckout checks apply to them.
			if (this.creditHandler.Client is CastlesPay)
			{
				(this.creditHandler.Client as CastlesPay).CardSwiped += this.MagneticStripeReader_MagstripeScanned;
			}
		}

		/// <summary>
		/// A read error is reported and then ends the activity through Completed; no transaction is
		/// submitted.
		/// </summary>
		private void MagneticStripeReader_CardReadError(object sender, CardReadErrorTypes e)
		{
			this.CardReadError?.Invoke(this, e);
			this.Completed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Unfocuses from the checkout activity
		/// </summary>
		public void Unfocus()
		{
			logger.Info($"CheckoutActivity Unfocus - Detaching BCS/MSR/FP");

			this.IsFocused = false;

			// Detach The Barcode Scanner
			this.barcodeScanner.BarcodeScanned -= this.BarcodeScanner_BarcodeScanned;

			// Detach The Magnetic Stripe Reader
			this.magneticStripeReader.CardRead -= this.MagneticStripeReader_MagstripeScanned;
			this.magneticStripeReader.CardReadError -= this.MagneticStripeReader_CardReadError;

			// StopEmv is called for any EMV reader, whether or not Focus started EMV.
			if (this.magneticStripeReader is IEmvReader)
			{
				(this.magneticStripeReader as IEmvReader).StopEmv();
			}

			// Detach The FP Scanner
			this.fingerprintScanner.FingerprintScanned -= this.FingerPrintScanner_FingerPrintScanned;

			if (this.creditHandler.Client is CastlesPay)
			{
				(this.creditHandler.Client as CastlesPay).CardSwiped -= this.MagneticStripeReader_MagstripeScanned;
			}
		}

		/// <summary>
		/// Completes the activity, and resets the checkout activity so new checkouts can be retried without resetting the kiosk completely
		/// </summary>
		public void Complete()
		{
			this.canCheckout = true;
			this.IsCompleted = true;
			this.Transaction = new TransactionData()
			{
				TransactionType = TransactionType.Charge,
			};
		}

		/// <summary>
		/// Event which is invoked when the magnetic stripe is scanned
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="cardData"></param>
		public void MagneticStripeReader_MagstripeScanned(object sender, CardData cardData)
		{
			this.sessionService.ActivityDetected(this, "CheckoutActivity OnActivity - MSR Swipe Read");

			try
			{
				// Only the first accepted input starts a checkout; canCheckout stays false until
				// Complete runs.
				if (canCheckout)
				{
					// Need to insure that we have the track2 mask data before even attempting to check which card we have.
					// apparently for commodore cards track2 isnt populated depending on the swipe (issue with the hardware apparently).
					if (!string.IsNullOrEmpty(cardData.Track2Masked))
					{
						logger.Warn("CheckoutActivity - MagneticStripeReader detected card swipe, cart is eligible for checkout");
						creditHandler.GetCardDataType(cardData);
						// The swipe is stored before Checkout so the submitted transaction carries
						// it.
						this.Transaction.CardSwipes.Add(cardData);
						this.Transaction.TransactionMethod = TransactionMethod.CREDIT_MSR;
						this.Checkout();
					}
					else
					{
						logger.Error($"CheckoutActivity - Missing Track2 Mask Data - unable to determine card type");
					}
				}
				else
				{
					logger.Warn("CheckoutActivity - MagneticStripeReader - additional scan after checkout started - ignoring");
				}
			}
			catch (Exception e)
			{
				logger.Error(e, "CheckoutActivity Error: An unhandled exception occurred while msr read");
			}
		}

		/// <summary>
		/// Event which is invoked when a barcode is scanned
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="barcode"></param>
		public void BarcodeScanner_BarcodeScanned(object sender, string barcode)
		{
			this.sessionService.ActivityDetected(this, "CheckoutActivity OnActivity - Barcode Scanned");

			try
			{
				if (canCheckout)
				{
					// Check that the barcode is not a product barcode, and the barcode scanned can issue redeem a purchase
					if (!this.IsProductBarcode(barcode) && this.creditHandler.IsBarcodePayment(barcode))
					{
						logger.Info("CheckoutActivity - Payment Barcode detected, cart is eligible to checkout");
						this.Transaction.Barcode = barcode;
						this.Transaction.TransactionMethod = TransactionMethod.BARCODE;
						this.Checkout();
					}
					else
					{
						logger.Info("CheckoutActivity - Invalid payment barcode Scanned " + barcode);
					}
				}
				else
				{
					logger.Warn("CheckoutActivity - BarcodeScanned - additional scan after checkout started - ignoring");
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex, "CheckoutActivity Error: An unhandled exception occurred while scanning barcodes");
			}
		}

		public void FingerPrintScanner_FingerPrintScanned(object sender, FingerprintData fingerprintData)
		{
			this.sessionService.ActivityDetected(this, "CheckoutActivity OnActivity - Fingerprint Scanned");

			// Prepare the transaction info
			try
			{
				if (canCheckout)
				{
					var fingerprint = this.fingerprintService.IdentifyFingerprint(fingerprintData.Fmd);
					// A null lookup means no enrolled match. The transaction is left unchanged and
					// checkout stays available.
					if (fingerprint != null)
					{
						logger.Info($"CheckoutActivity - FingerprintScanned - Successful scan & lookup - proceeding to checkout");
						this.Transaction.TransactionMethod = TransactionMethod.FINGERPRINT;
						this.Transaction.TokenIdentity = fingerprint.Id.ToString();
						this.Transaction.Token = fingerprint.TokenData;
						this.Checkout();
					}
					else
					{
						logger.Warn($"CheckoutActivity - FingerprintScanned - Successful scan, lookup, match failed");
					}
				}
				else
				{
					logger.Warn("CheckoutActivity - FingerprintScanned - additional scan after checkout started - ignoring");
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex, "CheckoutActivity Error: An unhandled exception occurred while scanning fingerprints");
			}
		}

		/// <summary>
		/// Simple method to return if the barcode is a valid product barcode
		/// </summary>
		/// <param name="barcode"></param>
		/// <returns></returns>
		private bool IsProductBarcode(string barcode)
		{
			bool isBarcode = false;

			try
			{
				// Null or empty input, and any exception, yield false, so such a barcode is then
				// judged only by IsBarcodePayment.
				if (!string.IsNullOrEmpty(barcode))
				{
					// Contains is a substring test over the whole list, so "123" also matches a
					// product listing "41234". It only narrows the set, and the exact split below
					// decides.
					var products = this.equipmentRepository.GetProducts().Where(x => x.Barcodes.Contains(barcode)).ToList();
					if (products.Any())
					{
						// Check if the barcode is exactly contained in the list (barcodes are stored as a comma delimited list)
						isBarcode = products.Any(p => p.Barcodes.Replace(" ", string.Empty).Split(',').Contains(barcode));
					}
				}
				else
				{
					logger.Error("CheckoutActivity IsProductBarcode - An empty barcode was submitted, cannot succeed");
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex, "CheckoutActivity IsProductBarcode - An unhandled exception has occurred");
			}

			return isBarcode;
		}

		/// <summary>
		/// Submits the transaction to the credit handler and proceeds with the checkout
		/// </summary>
		public void Checkout()
		{
			// Checkout waits for a CheckoutSuccess handler added after this reset, or for 10
			// seconds, and then submits either way. The Sale's payment type is StoredValueCard
			// only when a stored value card number is present.
			lock (this.checkoutLock)
			{
				this.listenerRegister.Reset();
				this.listenerTimeout = true;
			}
			// From here on, scans are ignored until Complete.
			this.canCheckout = false;

			this.sessionService.ActivityDetected(this, "Checkout");

			// Create The Sale Data
			this.Transaction.Sale = new Sale()
			{
				TransactionDate = DateTime.Now,
				SaleItems = this.shoppingCartService.ToSaleItems(),
				PaymentTypeId = string.IsNullOrEmpty(this.Transaction.GetStoredValueCardNumber()) ? PaymentTypes.CreditCard : PaymentTypes.StoredValueCard,
			};

			this.Transaction.ApplyTieredPricing(this.configuration);

			// Begin Listening For Transaction Status Updates
			this.Transaction.PropertyChanged += this.Transaction_PropertyChanged;

			// The result of WaitOne is not used; only a handler being added clears the flag.
			this.listenerRegister.WaitOne(10000);
			if (this.listenerTimeout)
			{
				logger.Error($"Listener timed out, nothing was registered to consume result of transaction in alloted 10 seconds");
			}

			// Submit Transaction
			this.creditHandler.SubmitTransaction(this.Transaction);
		}

		/// <summary>
		/// Like Checkout, except that a handler already subscribed counts as the consumer, and in
		/// that case the wait is skipped. accountInfo and its StoredValueInfo must be non-null.
		/// </summary>
		public void CheckOutWithLogin(TransactionData accountInfo)
		{
			lock (this.checkoutLock)
			{
				this.listenerRegister.Reset();
				// The processing screen that checks out with a login listens before it calls
				this.listenerTimeout = this.checkoutSuccess == null;
			}
			this.canCheckout = false;

			this.Transaction.StoredValueInfo = accountInfo.StoredValueInfo;
			// The stored value barcode replaces any barcode already on the transaction.
			this.Transaction.Barcode = accountInfo.StoredValueInfo.Barcode;

			this.sessionService.ActivityDetected(this, "Checkout");

			// Create The Sale Data
			this.Transaction.Sale = new Sale()
			{
				TransactionDate = DateTime.Now,
				SaleItems = this.shoppingCartService.ToSaleItems(),
				PaymentTypeId = string.IsNullOrEmpty(this.Transaction.GetStoredValueCardNumber()) ? PaymentTypes.CreditCard : PaymentTypes.StoredValueCard,
			};

			this.Transaction.ApplyTieredPricing(this.configuration);

			// Begin Listening For Transaction Status Updates
			this.Transaction.PropertyChanged += this.Transaction_PropertyChanged;

			// Waits only when no success handler existed at the reset; a handler added during the
			// wait clears the flag.
			if (this.listenerTimeout)
			{
				this.listenerRegister.WaitOne(10000);
			}
			if (this.listenerTimeout)
			{
				logger.Error($"Listener timed out, nothing was registered to consume result of transaction in alloted 10 seconds");
			}

			// Submit Transaction
			this.creditHandler.SubmitTransaction(this.Transaction);
		}
		/// <summary>
		/// Detaching comes first so a Canceled status cannot reach Transaction_PropertyChanged and
		/// raise CheckoutFailed there. Completed is raised once, here, after the release is
		/// submitted.
		/// </summary>
		public void SetTransactionTimedOut()
		{
			logger.Warn($"CheckoutActivity SetTransactionTimedOut - CC transaction timed out, OfflineCC disabled");

			// Dettach And Send Failure To The Credit Handler
			this.Transaction.PropertyChanged -= this.Transaction_PropertyChanged;
			this.Transaction.Status = CreditHandlerTransactionStatus.Canceled;
			this.creditHandler.SaveToDB(this.Transaction);

			// Release The Held Transaction (Alloted)
			var releaseTransaction = new TransactionData()
			{
				TransactionType = TransactionType.Release,
				TransactionMethod = this.Transaction.TransactionMethod,
				TransactionId = this.Transaction.TransactionId2,
				Sale = this.Transaction.Sale,
				CardSwipes = this.Transaction.CardSwipes,
				Barcode = this.Transaction.Barcode,
				Token = this.Transaction.Token,
			};
			// The release uses TransactionId2 as its transaction id and reuses the sale, swipes,
			// barcode and token of the held transaction.
			this.creditHandler.SubmitTransaction(releaseTransaction);
			this.Completed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Operation Invoked When The Transaction Fails But Is Allowed To Go Offline
		/// </summary>
		public void SetOffline()
		{
			// Only marks the transaction and stops listening. It raises no events and completes no
			// activities; the caller does that.
			logger.Info($"CheckoutActivity - Transaction Offline - Offline Enabled - Success");

			// Detach And Mark Transaction As Offline And Complete
			this.Transaction.Offline = true;
			this.Transaction.PropertyChanged -= this.Transaction_PropertyChanged;

			this.sessionService.ActivityAlert("TransactionWentOffline", $"TransactionID: {this.Transaction.Id} Method:{this.Transaction.TransactionMethod.ToString()} Amount:{this.Transaction.GetGrandTotal().ToString("c")}");
		}

		/// <summary>
		/// Only Status changes act. Approved or Offline count as success, Canceled counts as
		/// failure, and any other status keeps listening. In both outcomes, the outcome event is
		/// raised before detaching and before Completed.
		/// </summary>
		private void Transaction_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Wait until the transaction is marked complete
			var validStatuses = new List<CreditHandlerTransactionStatus>
			{
				CreditHandlerTransactionStatus.Approved,
				CreditHandlerTransactionStatus.Offline
			};
			if (e.PropertyName == "Status")
			{
				if (validStatuses.Contains(this.Transaction.Status))
				{
					logger.Info($"CheckoutActivity Transaction Success - marking complete");
					this.checkoutSuccess?.Invoke(this, this.Transaction);
					// The shopping activity is completed before Completed fires on this activity.
					this.sessionService.Complete(this.sessionService.GetActivity<IShoppingActivity>(), null);

					// Detach From Events
					this.Transaction.PropertyChanged -= this.Transaction_PropertyChanged;

					// Send UDP Message 
					this.SendSaleMessage(this.Transaction.Sale);
					this.Completed?.Invoke(this, EventArgs.Empty);
				}
				else if (this.Transaction.Status == CreditHandlerTransactionStatus.Canceled)
				{
					logger.Info($"CheckoutActivity - transaction Failure, going back to shopping");
					this.CheckoutFailed?.Invoke(this, this.Transaction);

					// Detach From Events
					this.Transaction.PropertyChanged -= this.Transaction_PropertyChanged;

					this.Completed?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Sends a completion message containing a sale object
		/// </summary>
		/// <param name="sale"></param>
		private void SendSaleMessage(Sale sale)
		{
			// Builds one SaleData per sale, with prices formatted as currency in the current
			// culture.
			SaleData message = new SaleData()
			{
				Canceled = false,
				Processed = DateTime.Now,
				Products = new List<ProductData>()
			};

			foreach (var item in sale.SaleItems)
			{
				message.Products.Add(new ProductData()
				{
					Count = item.Quantity,
					Name = item.ProductName,
					Price = item.Price.ToString("c")
				});
			}

			this.udpMessageService.SendMessage(new List<SaleData>() { message });
		}
	}
}
