/*
 * Checks how DeviceService is filled from the device-enable settings and how its devices then
 * behave. Each test gets its own SQLite file behind a ConfigurationService. CreateDeviceService
 * writes all ten enable settings before filling the service, so a test's mix of real and mock
 * devices depends only on the names it passes as off. The tests check which class each interface
 * resolves to, that StartAll turns on every device's Status, that a scanned barcode reaches
 * subscribers on another thread, and how DeviceTest.Reset treats required, optional and ignored
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DataModel.Repositories;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Device;
using Xunit;

namespace Kiosk.Tests
{
    public class DeviceServiceTests : IDisposable
    {
        /// <summary>
        /// One enable setting per device, in the same order as the interfaces AllDevices collects;
        /// passing this whole array as off switches every device off.
        /// </summary>
        private static readonly string[] enableSettings =
        {
            SettingNames.DEVICES_BARCODESCANNERENABLED, SettingNames.DEVICES_BILLVALIDATORENABLED, SettingNames.CAMERAENABLED,
            SettingNames.DEVICES_CASTLESTERMINALENABLED, SettingNames.DEVICES_FINGERPRINTSCANNERENABLED,
            SettingNames.DEVICES_MAGNETICSTRIPEREADERENABLED, SettingNames.DEVICES_NAYAXTERMINALENABLED,
            SettingNames.DEVICES_RFIDREADERENABLED, SettingNames.DEVICES_SENSORBOARDENABLED, SettingNames.DEVICES_UCBENABLED
        };

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so the GUID gives every test its
        /// own database file and no setting carries over between tests.
        /// </summary>
        private readonly string dbFile = Path.Combine(Path.GetTempPath(), $"devices-{Guid.NewGuid()}.sqlite");
        private readonly ConfigurationService config;

        public DeviceServiceTests()
        {
            config = new ConfigurationService("TEST", new EquipmentRepositorySqlite($"Data Source={dbFile}"));
        }

        public void Dispose()
        {
            // An IOException, such as one from a file still held open, is swallowed so cleanup
            // cannot fail a test that passed; other exceptions still surface.
            try { File.Delete(dbFile); } catch (IOException) { }
        }

        // Every device switched on, but those named off; the device service filled as IocContainer fills it.
        private DeviceService CreateDeviceService(params string[] off)
        {
            foreach (var setting in enableSettings)
            {
                // A setting is stored false only when its name is in off. With off holding just
                // the bill validator setting, that one is false and the other nine true; called
                // with no arguments, off is empty and all ten are true.
                config.SaveToDB(setting, Array.IndexOf(off, setting) < 0 ? "true" : "false");
            }

            var deviceService = new DeviceService();
            KioskHarness.AddDevices(deviceService, config, null);
            return deviceService;
        }

        private static List<IDevice> AllDevices(DeviceService deviceService)
        {
            // The ten interfaces mirror enableSettings, so an assertion over this list covers
            // every device the settings control.
            return new List<IDevice>
            {
                deviceService.GetDevice<IBarcodeScanner>(), deviceService.GetDevice<IBillValidator>(), deviceService.GetDevice<ICamera>(),
                deviceService.GetDevice<ICastlesTerminal>(), deviceService.GetDevice<IFingerprintScanner>(),
                deviceService.GetDevice<IMagneticStripeReader>(), deviceService.GetDevice<INayaxTerminal>(),
                deviceService.GetDevice<IRfidReader>(), deviceService.GetDevice<ISensorBoard>(), deviceService.GetDevice<IUcb>()
            };
        }

        [Fact]
        public void ADeviceSwitchedOffIsItsMockAndOneSwitchedOnIsTheDevice()
        {
            // Only these two are off, so the barcode scanner resolves to the real class while the
            // bill validator and sensor board resolve to their mocks.
            var deviceService = CreateDeviceService(SettingNames.DEVICES_BILLVALIDATORENABLED, SettingNames.DEVICES_SENSORBOARDENABLED);

            Assert.IsType<BarcodeScanner>(deviceService.GetDevice<IBarcodeScanner>());
            Assert.IsType<MockBillValidator>(deviceService.GetDevice<IBillValidator>());
            Assert.IsType<MockSensorBoard>(deviceService.GetDevice<ISensorBoard>());

            // A second service on the same configuration rewrites all ten settings as false; the
            // first service's assertions have already run by then.
            var allOff = CreateDeviceService(enableSettings);
            Assert.IsType<MockBarcodeScanner>(allOff.GetDevice<IBarcodeScanner>());
            Assert.IsType<MockCamera>(allOff.GetDevice<ICamera>());
            Assert.IsType<MockCastlesTerminal>(allOff.GetDevice<ICastlesTerminal>());
            Assert.IsType<MockFingerprintScanner>(allOff.GetDevice<IFingerprintScanner>());
            Assert.IsType<MockMagneticStripeReader>(allOff.GetDevice<IMagneticStripeReader>());
            Assert.IsType<MockNayaxTerminal>(allOff.GetDevice<INayaxTerminal>());
            Assert.IsType<MockRfidReader>(allOff.GetDevice<IRfidReader>());
            Assert.IsType<MockUCB>(allOff.GetDevice<IUcb>());
        }

        [Fact]
        public void StartAllStartsEveryDeviceAndRaisesServiceStarted()
        {
            var deviceService = CreateDeviceService();
            bool started = false;
            // Subscribed before StartAll so a ServiceStarted raised during the call is seen.
            deviceService.ServiceStarted += (s, e) => started = true;

            // Every device reports false before StartAll, so the true values checked afterwards
            // come from the start itself.
            Assert.All(AllDevices(deviceService), x => Assert.False(x.Status()));
            deviceService.StartAll();

            Assert.True(started);
            Assert.All(AllDevices(deviceService), x => Assert.True(x.Status()));
        }

        [Fact]
        public void ABarcodeEnteredByHandReachesTheSubscribersOnAWorkerThread()
        {
            var scanner = CreateDeviceService().GetDevice<IBarcodeScanner>();
            string scanned = null;
            int thread = 0;
            // The handler sets this event, and the test waits up to 20 seconds, so a delivery on
            // another thread is awaited instead of raced.
            using var received = new ManualResetEventSlim();
            scanner.BarcodeScanned += (s, barcode) =>
            {
                scanned = barcode;
                thread = Environment.CurrentManagedThreadId;
                received.Set();
            };

            scanner.ScanBarcode("0123456789012");

            Assert.True(received.Wait(20000));
            Assert.Equal("0123456789012", scanned);
            // A different managed thread ID shows the handler did not run on the test thread that
            // called ScanBarcode.
            Assert.NotEqual(Environment.CurrentManagedThreadId, thread);
        }

        [Fact]
        public void ResetKeepsIgnoredDevicesAndOptionalTests()
        {
            var required = new Test("Insert $1 Bill", 1, TestStatus.UNTESTED);
            var optional = new Test("Insert $50 Bill", 50, TestStatus.OPTIONAL);
            var billValidator = new DeviceTest(typeof(IBillValidator), "BILL VALIDATOR", null)
            {
                Tests = new List<Test> { required, optional },
                Status = TestStatus.UNTESTED
            };
            var ignored = new DeviceTest(typeof(ISensorBoard), "SENSOR BOARD", null)
            {
                Tests = new List<Test> { new Test("TEMPERATURE SENSOR #1", 1, TestStatus.UNTESTED) },
                Status = TestStatus.IGNORE
            };

            // With only the required test passed the device is already PASSED, so the untested
            // optional test does not hold it back.
            billValidator.UpdateTest(required, TestStatus.PASSED);
            Assert.Equal(TestStatus.PASSED, billValidator.Status);
            billValidator.UpdateTest(optional, TestStatus.PASSED);
            // Reset puts the required test back to UNTESTED with Tested false and the device to
            // UNTESTED, but returns the optional test to OPTIONAL even though it was passed.
            billValidator.Reset();
            // A device whose status is IGNORE keeps that status through Reset.
            ignored.Reset();

            Assert.Equal(TestStatus.UNTESTED, billValidator.Status);
            Assert.Equal(TestStatus.UNTESTED, required.Status);
            Assert.Equal(TestStatus.OPTIONAL, optional.Status);
            Assert.False(required.Tested);
            Assert.Equal(TestStatus.IGNORE, ignored.Status);
        }
    }
}
