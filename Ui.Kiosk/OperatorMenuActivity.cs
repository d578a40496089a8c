/*
 * Tracks focus and completion for the operator menu without attaching to any device. The flag
 * starts true from the constructor, Focus clears it, and both Unfocus and Complete set it again.
 */
using System;
using Service.CreditHandler;
using Service.Device;
using Service.Session;

namespace Ui.Kiosk
{
	public class OperatorMenuActivity : IOperatorMenuActivity
	{
		ISessionService sessionService;
		IDeviceService deviceService;
		ICreditHandlerService creditHandler;

		IBarcodeScanner barcodeScanner;
		IMagneticStripeReader magneticStripeReader;

		public event EventHandler<string> ActivityDetected;
		public event EventHandler Completed;

		public bool IsCompleted { get; set; }
		public bool IsFocused { get; private set; }
		public bool HasTimer => false;

		public OperatorMenuActivity()
		{
			IsCompleted = true;
		}

		public void Focus()
		{
			logger.Info("OperatorMenuActivity Focus");
			IsFocused = true;
			IsCompleted = false;
		}

		public void Unfocus()
		{
			logger.Info("OperatorMenuActivity Unfocus");
			IsFocused = false;
			IsCompleted = true;
		}

		public void Complete()
		{
			IsCompleted = true;
		}

		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
	}
}
