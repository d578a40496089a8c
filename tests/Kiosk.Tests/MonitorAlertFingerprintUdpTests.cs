/*
 * Covers several kiosk services against a throwaway SQLite database: temperature monitoring with
 * area locks, UCB credit arithmetic, alert-to-message routing, fingerprint enrolment and lookup,
 * and UDP sale broadcasting. Each test writes settings with SaveToDB before building the service
 * that reads them. It then checks results through the repository or the service's own state. The
 * shared DeviceService holds the sensor board or test device that a test adds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DataModel;
using DataModel.Repositories;
using Newtonsoft.Json;
using Service.Alert;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Device;
using Service.Fingerprint;
using Service.Session;
using Service.TemperatureMonitor;
using Service.UcbMonitor;
using Service.UdpMessage;
using Xunit;

namespace Kiosk.Tests
{
    public class MonitorAlertFingerprintUdpTests : IDisposable
    {
        // A device of the test that raises an alert when told to (no stand-in raises alerts by itself).
        public class AlertingDevice : IRfidReader
        {
            public event EventHandler<DeviceAlertArgs> DeviceAlert;

            /// <summary>
            /// Raising DeviceAlert on demand lets a test fire a device alert at a chosen moment;
            /// with no subscriber the null-conditional call does nothing.
            /// </summary>
            public void Alert(string subject, string message) => DeviceAlert?.Invoke(this, new DeviceAlertArgs { Subject = subject, Message = message });
            public void Start() { }
            public bool Status() => true;
            public void Stop() { }
        }

        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test gets its own
        /// database file name.
        /// </summary>
        private readonly string dbFile = Path.Combine(Path.GetTempPath(), $"monitors-{Guid.NewGuid()}.sqlite");
        private readonly EquipmentRepositorySqlite repository;
        private readonly ConfigurationService config;
        private readonly DeviceService deviceService = new DeviceService();

        public MonitorAlertFingerprintUdpTests()
        {
            repository = new EquipmentRepositorySqlite($"Data Source={dbFile}");
            config = new ConfigurationService("TEST", repository);
        }

        public void Dispose()
        {
            // A file still open through a pooled SQLite connection makes Delete throw IOException,
            // and cleanup ignores that rather than fail the test.
            try { File.Delete(dbFile); } catch (IOException) { }
        }

        [Fact]
        public void OverTemperatureAreaIsLockedAfterTheCountdownUntilReset()
        {
            repository.UpsertProducts(new List<Product>
            {
                new Product { Id = 1, Code = "MILK", Name = "Milk", Area = "Cooler" },
                new Product { Id = 2, Code = "CHIPS", Name = "Chips", Area = "Shelf" },
            });
            // Monitor 2 covers the Cooler area with a Max of 41 and an Offset of -2. Only MILK
            // sits under it, so CHIPS in the Shelf area must stay unlocked.
            config.SaveToDB(SettingNames.TEMPERATUREMONITOR_MONITORS, "[{'Id':2,'Areas':'Cooler','Max':41,'Offset':-2,'Shutdown':0}]");
            // A 30 ms check interval keeps readings frequent, so the countdown and lock happen
            // well within the 20-second wait.
            config.SaveToDB(SettingNames.TEMPERATUREMONITOR_INTERVALMILLISECONDS, "30");
            config.SaveToDB(SettingNames.DEVICES_SENSORBOARDENABLED, "true");
            // The second sensor value, 47, plus the Offset of -2 gives the 45 asserted for monitor
            // 2, which is above the Max of 41. The empty first value gives no reading, hence null
            // for monitor 1.
            config.SaveToDB(SettingNames.DEVICES_SENSORBOARDTEMPERATURES, ",47");
            deviceService.AddDevice(SensorBoard.Factory(config, deviceService));

            var monitorService = new TemperatureMonitorService(deviceService, config, repository);
            var alertService = new AlertService(deviceService, monitorService, new SessionService(config), null, repository);
            alertService.Start();
            bool countDownStarted = false;
            var locked = new ManualResetEventSlim();
            monitorService.CountDownStart += (s, e) => countDownStarted = true;
            monitorService.TemperatureLocked += (s, id) => locked.Set();
            monitorService.Start();

            // Five monitors are listed even though only Id 2 is configured.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, monitorService.TemperatureMonitors.Select(m => m.Id));
            Assert.Equal(45m, monitorService.GetTemperatures()[2]);
            Assert.Null(monitorService.GetTemperatures()[1]);

            Assert.True(locked.Wait(20000));
            Assert.True(countDownStarted);
            Assert.True(monitorService.TemperatureMonitors.Single(m => m.Id == 2).Locked);
            Assert.True(repository.GetProduct("MILK").TempLock);
            Assert.False(repository.GetProduct("CHIPS").TempLock);
            // Locking also queues a TemperatureLock message waiting to be posted.
            Assert.Contains(repository.GetUnpostedMessages(), m => m.Subject == "TemperatureLock");

            // After a restart the monitor is still locked, so the operator can unlock it
            var restarted = new TemperatureMonitorService(deviceService, config, repository);
            Assert.Equal(new[] { 2 }, restarted.TemperatureMonitors.Where(m => m.Locked).Select(m => m.Id));

            // A sensor value of 38 with the Offset of -2 reads 36, under the Max of 41, so the
            // reading is below the limit before the lock is reset.
            config.SaveToDB(SettingNames.DEVICES_SENSORBOARDTEMPERATURES, ",38");
            // Resetting clears the monitor's lock and also the TempLock of the products in its
            // area.
            restarted.ResetTempSensorLock(2);
            Assert.False(restarted.TemperatureMonitors.Single(m => m.Id == 2).Locked);
            Assert.False(repository.GetProduct("MILK").TempLock);
        }

        [Fact]
        public void UcbCreditKeepsWhatACashCheckoutLeavesOver()
        {
            var ucb = new UcbMonitorService(deviceService, config);
            ucb.AddCredit(20);
            ucb.AddCredit(5);
            Assert.Equal(25m, ucb.Credit);

            // CashCheckoutActivity: credit over the total stays as credit, no change is given.
            ucb.AdjustCredit(ucb.Credit - 18.50m);
            // Adding 1 after the adjustment shows that AdjustCredit sets the credit rather than
            // adding to it: 20 + 5 = 25, then 25 - 18.50 = 6.50, then 6.50 + 1 = 7.50. Had it
            // added, the credit would be 32.50.
            ucb.AddCredit(1);
            Assert.Equal(7.50m, ucb.Credit);
        }

        [Fact]
        public void SessionAndDeviceAlertsBecomeMessagesWaitingToBePosted()
        {
            var device = new AlertingDevice();
            deviceService.AddDevice(device);
            var session = new SessionService(config);
            var alertService = new AlertService(deviceService, new TemperatureMonitorService(deviceService, config, repository), session, null, repository);
            alertService.Start();

            // Both alerts are checked right after they are raised, with no wait, so AlertService
            // must store each message during the raising call.
            session.ActivityAlert("InvalidBarcode", "ShoppingActivity BarcodeScanned - Invalid Barcode Scanned 123");
            device.Alert("CashBoxRemoved", "the cash box is out");

            List<Message> messages = repository.GetUnpostedMessages();
            Assert.Contains(messages, m => m.MessageType == MessageTypes.Warning && m.Subject == "InvalidBarcode" && m.Body.Contains("Invalid Barcode Scanned 123"));
            Assert.Contains(messages, m => m.Subject == "CashBoxRemoved" && m.Body.Contains("the cash box is out"));
        }

        [Fact]
        public void EnrolledFingerprintIsIdentifiedAndAnotherIsNot()
        {
            var fingerprintService = new FingerprintService(repository, config);
            byte[] finger = { 1, 2, 3, 4 };
            // Four identical scans of the same template are enrolled together.
            var scans = Enumerable.Range(0, 4).Select(i => new FingerprintData { Fmd = finger }).ToList();

            Assert.NotNull(fingerprintService.EnrollFingerprint("ACC1", "TOKEN1", scans));
            // Enrolling the same finger for a second account returns null.
            Assert.Null(fingerprintService.EnrollFingerprint("ACC2", "TOKEN2", scans));
            // Two scans that differ from each other also enroll nothing for ACC2.
            Assert.Null(fingerprintService.EnrollFingerprint("ACC2", "TOKEN2", new List<FingerprintData> { new FingerprintData { Fmd = new byte[] { 9 } }, new FingerprintData { Fmd = new byte[] { 8 } } }));

            AccountFingerprint found = fingerprintService.IdentifyFingerprint(new byte[] { 1, 2, 3, 4 });
            Assert.Equal("ACC1", found.AccountId);
            Assert.Equal("TOKEN1", found.TokenData);
            Assert.True(found.Id > 0);
            Assert.Null(fingerprintService.IdentifyFingerprint(new byte[] { 4, 3, 2, 1 }));
            Assert.NotNull(fingerprintService.GetAccountFingerprint("ACC1"));

            // Removal is by account, and it also stops the template from being identified.
            fingerprintService.RemoveFingerprint("ACC1");
            Assert.Null(fingerprintService.IdentifyFingerprint(finger));
            Assert.Null(fingerprintService.GetAccountFingerprint("ACC1"));
        }

        [Fact]
        public void SaleSentOverUdpIsReceivedOnTheConfiguredPort()
        {
            // Binding to port 0 on loopback gets a free port, which is then written to the
            // configuration so UdpMessageService sends there.
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // A two-second receive timeout makes Receive throw SocketException instead of
                // blocking forever if no datagram arrives.
                receiver.Client.ReceiveTimeout = 2000;
                config.SaveToDB(SettingNames.UDPMESSAGE_SUBNETADDRESS, "127.0.0.1");
                config.SaveToDB(SettingNames.UDPMESSAGE_PORT, ((IPEndPoint)receiver.Client.LocalEndPoint).Port.ToString());
                var udp = new UdpMessageService(config);

                udp.SendMessage(new List<SaleData>
                {
                    new SaleData { Canceled = false, Processed = DateTime.Now, Products = new List<ProductData> { new ProductData { Count = 2, Name = "Milk", Price = "$1.50" } } }
                });

                // Result reports whether the last SendMessage succeeded.
                Assert.True(udp.Result);
                IPEndPoint from = null;
                // The datagram carries the sale as UTF-8 JSON and is deserialised as a single
                // SaleData.
                SaleData received = JsonConvert.DeserializeObject<SaleData>(Encoding.UTF8.GetString(receiver.Receive(ref from)));
                Assert.False(received.Canceled);
                Assert.Equal("Milk", received.Products.Single().Name);
                Assert.Equal(2, received.Products.Single().Count);

                // With the port setting cleared, the next send reports failure through Result
                // rather than throwing.
                config.SaveToDB(SettingNames.UDPMESSAGE_PORT, "");
                udp.SendMessage(new List<SaleData> { new SaleData() });
                Assert.False(udp.Result);
            }
        }
    }
}
