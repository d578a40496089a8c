/*
 * Runs an interactive hardware check: while focused, it listens to the barcode scanner, card
 * reader, bill validator, door sensors and fingerprint scanner, and turns each event into a
 * DeviceTestResult raised through TestPerformed. Focus must come before Unfocus, because Focus
 * fetches the devices from the device service and Unfocus detaches from those same instances. The
 * two door handlers share the doorOpen state with ReadSensorBoard, which reports it together with
 * the current temperature readings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Service.CreditHandler;
using Service.Device;
using Service.Session;
using Timer = System.Timers.Timer;

namespace Ui.Kiosk
{
	public class DeviceTestsActivity : IDeviceTestsActivity
	{
		const string ACTIVITY_NAME = "Device Test";

		public event EventHandler<DeviceTestResult> TestPerformed;
		public event EventHandler Completed;

		public bool IsCompleted { get; set; }
		public bool IsFocused { get; private set; }
		public bool HasTimer => false;

		/// <summary>
		/// Stays null until the first door event, so a sensor read before then reports temperatures
		/// with no door state.
		/// </summary>
		bool? doorOpen = null;
		Timer sensorBoardTimer;

		ISessionService sessionService;
		IDeviceService deviceService;

		IBarcodeScanner barcodeScanner;
		IBillValidator billValidator;
		IFingerprintScanner fingerprintScanner;
		IMagneticStripeReader magneticStripeReader;
		ISensorBoard sensorBoard;

		public DeviceTestsActivity(ISessionService sessionService, IDeviceService deviceService)
		{
			this.sessionService = sessionService;
			this.deviceService = deviceService;

			// Starts out completed; in this class only Focus clears the flag and only Complete
			// sets it again.
			IsCompleted = true;
		}

		public void Focus()
		{
			logger.Info("DeviceTestsActivity Focus - Attaching BCS/MSR/BV/SB/FP");
			IsFocused = true;
			IsCompleted = false;

			barcodeScanner = deviceService.GetDevice<IBarcodeScanner>();
			barcodeScanner.BarcodeScanned += BarcodeScanner_BarcodeScanned;

			magneticStripeReader = deviceService.GetDevice<IMagneticStripeReader>();
			magneticStripeReader.CardRead += MagneticStripeReader_MagstripeScanned;

			billValidator = deviceService.GetDevice<IBillValidator>();
			billValidator.BillInserted += BillValidator_BillInserted;
			// Bills are accepted only while this activity is focused, and Unfocus turns acceptance
			// off again.
			billValidator.EnableAcceptance();

			sensorBoard = deviceService.GetDevice<ISensorBoard>();
			sensorBoard.DoorOpened += SensorBoard_DoorOpened;
			sensorBoard.DoorClosed += SensorBoard_DoorClosed;

			fingerprintScanner = deviceService?.GetDevice<IFingerprintScanner>();
			fingerprintScanner.FingerprintScanned += FingerprintScanner_FingerprintScanned;

			// When the card reader is the concrete model with an MSR fallback switch, fallback is
			// turned on for the test and turned off again in Unfocus.
			if (magneticStripeReader is IngenicoUC285)
				(magneticStripeReader as IngenicoUC285).MsrFallbackEnabled = true;
		}

		public void Unfocus()
		{
			logger.Info("DeviceTestsActivity Unfocus - Detaching BCS/MSR/BV/SB/FP");
			IsFocused = false;

			barcodeScanner.BarcodeScanned -= BarcodeScanner_BarcodeScanned;

			if (magneticStripeReader is IngenicoUC285)
				(magneticStripeReader as IngenicoUC285).MsrFallbackEnabled = false;

			magneticStripeReader.CardRead -= MagneticStripeReader_MagstripeScanned;
			billValidator.BillInserted -= BillValidator_BillInserted;
			billValidator.DisableAcceptance();
			sensorBoard.DoorOpened -= SensorBoard_DoorOpened;
			sensorBoard.DoorClosed -= SensorBoard_DoorClosed;
			fingerprintScanner.FingerprintScanned -= FingerprintScanner_FingerprintScanned;
		}

		void BarcodeScanner_BarcodeScanned(object sender, string e)
		{
			sessionService.ActivityDetected(this, "Device Test OnActivity - Barcode Scanner Test Scan Read");

			// Entries go in fixed positions: the activity type, then the pass flag, then the
			// message text.
			List<object> results = new List<object>();
			results.Add(this.GetType());
			// A null or empty scan is still reported, as a failed test, rather than being dropped.
			if (string.IsNullOrEmpty(e))
			{
				results.Add(false);
				results.Add("Scan Missing Barcode Data");

				logger.Error("Device Test - Test Missing Barcode Data");
			}
			else
			{
				results.Add(true);
				results.Add("Scan Returned: " + e);
			}

			TestPerformed?.Invoke(this, new DeviceTestResult
			{
				DeviceType = typeof(IBarcodeScanner),
				Results = results.ToArray()
			});
		}

		void BillValidator_BillInserted(object sender, BillValidatorEventArgs e)
		{
			sessionService.ActivityDetected(this, string.Format("{0} OnActivity - Bill Validator Test ${1}.00 Bill Inserted", ACTIVITY_NAME, e.Denomination));

			// Unlike the other results, this one puts the denomination before the message; a 20
			// bill gives [type, true, 20, "Successfully inserted $20.00 bill"].
			List<object> results = new List<object>();
			results.Add(this.GetType());
			results.Add(true);
			results.Add(e.Denomination);
			results.Add(string.Format("Successfully inserted ${0}.00 bill", e.Denomination));

			TestPerformed?.Invoke(this, new DeviceTestResult
			{
				DeviceType = typeof(IBillValidator),
				Results = results.ToArray()
			});
		}

		void FingerprintScanner_FingerprintScanned(object sender, FingerprintData fingerprintData)
		{
			sessionService.ActivityDetected(this, "Device Test OnActivity - Fingerprint Scanner Test Scan Read");

			// Any scan counts as a pass; the fingerprint data itself is not inspected.
			List<object> results = new List<object>();
			results.Add(this.GetType());
			results.Add(true);
			results.Add("Fingerprint Scanned");

			TestPerformed?.Invoke(this, new DeviceTestResult
			{
				DeviceType = typeof(IFingerprintScanner),
				Results = results.ToArray()
			});
		}

		void MagneticStripeReader_MagstripeScanned(object sender, CardData e)
		{
			sessionService.ActivityDetected(this, "Device Test OnActivity - MSR Test Swipe Read");

			List<object> results = new List<object>();
			results.Add(this.GetType());
			// The masked track 2 data decides the outcome; only on success is the reader's serial
			// number queried and added to the message.
			if (!string.IsNullOrEmpty(e.Track2Masked))
			{
				results.Add(true);
				results.Add("Device Serial: " + magneticStripeReader.GetSerialNumber() + Environment.NewLine +
					"Data Returned: " + e.Track2Masked);
			}
			else
			{
				results.Add(false);
				results.Add("Missing Track 2 Data");
				logger.Error("Device Test - Test Missing Track2 Mask Data - unable to determine card type");
			}

			TestPerformed?.Invoke(this, new DeviceTestResult
			{
				DeviceType = typeof(IMagneticStripeReader),
				Results = results.ToArray()
			});
		}

		/// <summary>
		/// Both door handlers record the new state before reading, so the result reflects the event
		/// that triggered it.
		/// </summary>
		void SensorBoard_DoorOpened(object sender, EventArgs e)
		{
			doorOpen = true;
			ReadSensorBoard();
		}

		void SensorBoard_DoorClosed(object sender, EventArgs e)
		{
			doorOpen = false;
			ReadSensorBoard();
		}

		void ReadSensorBoard()
		{
			// Each reading becomes display text under the same sensor key that GetTemperatures
			// returned.
			Dictionary<int, string> strTemps = new Dictionary<int, string>();
			var temps = sensorBoard.GetTemperatures(new Dictionary<int, decimal?>());
			foreach(var temp in temps)
			{
				strTemps.Add(temp.Key, DisplayTemp(temp.Value));
			}

			// Sensor board results carry no activity type or pass flag: the door state text comes
			// first when known, then the temperature dictionary, so before any door event the
			// array has a single entry.
			List<object> results = new List<object>();
			if (doorOpen != null)
				results.Add(doorOpen.GetValueOrDefault() ? "OPENED" : "CLOSED");
			results.Add(strTemps);

			TestPerformed?.Invoke(this, new DeviceTestResult
			{
				DeviceType = typeof(ISensorBoard),
				Results = results.ToArray()
			});
		}

		/// <summary>
		/// Shows at most one decimal place with a °F suffix, e.g. 72.46 becomes "72.5°F"; a null
		/// reading yields an empty string.
		/// </summary>
		public string DisplayTemp(decimal? temp)
		{
			if (temp != null)
				return String.Format("{0:#.#°F}", temp.GetValueOrDefault());
			return String.Empty;
		}

		/// <summary>
		/// Returns to the caller at the first await, then after one second re-reads the sensors and
		/// raises TestPerformed; being async void, it cannot be awaited.
		/// </summary>
		public async void RefreshSensorBoard()
		{
			await Task.Delay(1000);

			ReadSensorBoard();
		}

		public void Complete()
		{
			IsCompleted = true;
		}

		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
	}

	/// <summary>
	/// Payload of TestPerformed: DeviceType names the device interface tested and Results holds the
	/// positional values built by each handler.
	/// </summary>
	public class DeviceTestResult
	{
		public Type DeviceType { get; set; }
		public object[] Results { get; set; }
	}
}
