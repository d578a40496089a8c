using System;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using DataModel.Repositories;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Device;
using Service.Session;
using Service.ShoppingCart;
using Service.UcbMonitor;

namespace Ui.Kiosk
{
	/// <summary>
	/// Cash payment activity. While acceptance is enabled, each bill from the bill validator is
	/// credited to the UCB monitor and kept in a list. Checkout settles that credit against the
	/// cart's cash total and saves the sale and the bills.
	/// </summary>
	public class CashCheckoutActivity : ICashCheckoutActivity
	{
		private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

		private const string ACTIVITY_NAME = "CashCheckoutActivity";

		private List<Bill> bills = null;

		private ISessionService sessionService = null;
		private IDeviceService deviceService = null;
		private IBillValidator billValidator = null;
		private IShoppingCartService shoppingCartService = null;
		private IConfigurationService configurationService;
		private IUcbMonitorService UCBMonitorService;
		private ICreditHandlerService creditHandler = null;
		private IEquipmentRepository equipmentRepository;

		public TransactionData Transaction { get; set; }

		public event EventHandler<TransactionData> CheckoutFailed;
		public event EventHandler<TransactionData> CheckoutSuccess;
		public event EventHandler<TransactionData> BillInserted;
		public event EventHandler Completed;

		public bool IsFocused { get; set; }
		public bool IsCompleted { get; set; }

		public bool HasTimer
		{
			get
			{
				return true;
			}
		}

		public CashCheckoutActivity(ISessionService session, IDeviceService devSvc, ICreditHandlerService creditHandler, IShoppingCartService cartSvc, IUcbMonitorService UCBMonitorService, IConfigurationService configurationService, IEquipmentRepository equipmentRepository)
		{
			this.sessionService = session;
			this.deviceService = devSvc;
			this.shoppingCartService = cartSvc;
			this.UCBMonitorService = UCBMonitorService;
			this.configurationService = configurationService;
			this.creditHandler = creditHandler;
			this.equipmentRepository = equipmentRepository;
			// The activity starts out completed. Focus clears the flag and Complete sets it again.
			this.IsCompleted = true;
		}

		public void Focus()
		{
			logger.Info($"CashCheckoutActivity Focus - Attaching BV");

			this.IsFocused = true;
			this.IsCompleted = false;
		}

		public void Unfocus()
		{
			logger.Info($"CashCheckoutActivity Unfocus - Detaching BV");

			this.IsFocused = false;
			DisableAcceptance();
		}

		/// <summary>
		/// Sets up the current state required for a transaction
		/// </summary>
		/// <param name="transaction"></param>
		public void BeginTransaction(TransactionData transaction)
		{
			this.Transaction = transaction;
			// The id is the current Unix time in whole seconds as a string, so two transactions
			// begun within the same second get the same id.
			this.Transaction.TransactionId = new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds().ToString();
			this.Transaction.TransactionRequest = "CASH PURCHASE";

			// BeginTransaction must run before any bill is inserted or Checkout is called, since
			// both use this list and Transaction.
			this.bills = new List<Bill>();
			this.Transaction.TransactionMethod = DataModel.TransactionMethod.CASH_DEVICE;
		}

		/// <summary>
		/// Enables the bill validator to accept cash transactions 
		/// </summary>
		public void EnableAcceptance()
		{
			// The device is looked up again and the handler is attached on every call, so each
			// call needs a matching DisableAcceptance.
			this.billValidator = this.deviceService.GetDevice<IBillValidator>();
			this.billValidator.BillInserted += this.BillValidator_BillInserted;
			this.billValidator.EnableAcceptance();
		}

		/// <summary>
		/// Disables the bill validator from accepting cash transactions
		/// </summary>
		public void DisableAcceptance()
		{
			// The validator stays null until EnableAcceptance has run, so an Unfocus before that
			// does nothing here.
			if (this.billValidator != null)
			{
				this.billValidator.DisableAcceptance();
				this.billValidator.BillInserted -= this.BillValidator_BillInserted;
			}
		}

		/// <summary>
		/// Operation for when a bill is inserted
		/// This operation will increase the current client credit
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BillValidator_BillInserted(object sender, BillValidatorEventArgs e)
		{
			this.sessionService.ActivityDetected(this, "CashCheckoutActivity OnActivity - Bill Inserted");
			this.UCBMonitorService.AddCredit(e.Denomination);

			// Bills are only held in memory until Checkout writes them to the database.
			this.bills.Add(new Bill()
			{
				Denomination = e.Denomination,
				AcceptedDate = DateTime.Now,
				TransactionId = this.Transaction.TransactionId
			});

			this.BillInserted?.Invoke(this, this.Transaction);
		}

		/// <summary>
		/// Operation returns the current UCB Credit
		/// </summary>
		/// <returns></returns>
		public decimal GetAvailableCredit()
		{
			return this.UCBMonitorService.Credit; // so just return credit and do the cart math in the view model
		}

		/// <summary>
		/// Saves Inserted Bills To The Database
		/// </summary>
		private void SaveBillsToDB()
		{
			this.equipmentRepository.UpsertBills(this.bills);
		}

		/// <summary>
		/// Completes the activity
		/// </summary>
		public void Complete()
		{
			this.IsCompleted = true;
			this.Transaction = null;
		}

		/// <summary>
		/// Begins the checkout process on the activity
		/// </summary>
		public void Checkout()
		{
			var clientCredit = this.UCBMonitorService.Credit;
			var cartTotal = this.shoppingCartService.GetShoppingCartTotal().CashTotal;

			// Credit and total are read first; Unfocus then disables acceptance so no bill arrives
			// during settlement.
			this.Unfocus();

			// With zero change configured, all credit is consumed however much was inserted.
			// Otherwise leftover credit stays, e.g. 20.00 inserted for a 13.50 cart leaves 6.50;
			// credit at or below the total leaves 0.00.
			if (configurationService.GetValue(SettingNames.CREDITHANDLER_CASHCHECKOUTZEROCHANGE, false))
			{
				this.UCBMonitorService.AdjustCredit(0.00M);
			}
			// Check Client Credit Amount
			else if (clientCredit > cartTotal)
			{
				clientCredit -= cartTotal; // Subtract The Transaction From The Client Credit
										   // Updating Client Credit
				this.UCBMonitorService.AdjustCredit(clientCredit); // update model & ui
			}
			else
			{
				this.UCBMonitorService.AdjustCredit(0.00M);
			}

			// Create a new sale object, and force the payment type to cash
			this.Transaction.Sale = new Sale()
			{
				TransactionDate = DateTime.Now,
				TransactionId = this.Transaction.TransactionId,
				SaleItems = this.shoppingCartService.ToSaleItems(),
				PaymentTypeId = PaymentTypes.Cash,
			};
			// Tiered pricing is applied after the cart items are copied and before the transaction
			// is saved.
			this.Transaction.ApplyTieredPricing(configurationService);

			sessionService.ActivityDetected(this, "CashCheckout");
			this.Transaction.Status = CreditHandlerTransactionStatus.Approved;
			this.creditHandler.SaveSalesToDB(this.Transaction);
			this.creditHandler.SaveToDB(this.Transaction);

			logger.Info($"CashCheckoutActivity Transaction Success - marking complete");
			this.CheckoutSuccess?.Invoke(this, this.Transaction);
			this.sessionService.Complete(this.sessionService.GetActivity<IShoppingActivity>(), null);
			this.Completed?.Invoke(this, EventArgs.Empty);
			// Bills are written and the list cleared only after the success, session and Completed
			// notifications have run.
			this.SaveBillsToDB();

			this.bills.Clear();
		}

		/// <summary>
		/// Marks the transaction Canceled and saves it. Inserted bills are neither saved nor
		/// cleared here, and the UCB credit is left as it is.
		/// </summary>
		public void SetTransactionTimedOut()
		{
			logger.Warn($"CashCheckoutActivity SetTransactionTimedOut - Cash Insert Timed Out");

			// Send Failure To The Credit Handler
			this.Transaction.Status = CreditHandlerTransactionStatus.Canceled;
			this.creditHandler.SaveToDB(this.Transaction);

			this.CheckoutFailed?.Invoke(this, this.Transaction);
			this.Completed?.Invoke(this, EventArgs.Empty);
		}
	}
}
