/*
 * Exercises the kiosk's middleware layer end to end over HTTP. Each test writes a JSON data file
 * into a fresh temp folder and starts a Server on a free loopback port that answers from that file
 * and writes what it receives back into it. It then drives either MiddlewareClient directly, or a
 * MiddlewareService built on a SQLite repository and a ConfigurationService. Assertions read the
 * data file back through Stored to see what the server got, and read the repository to see what
 * the service stored locally. Each test instance owns its folder and server, so Dispose must stop
 * the server and release pooled SQLite handles before the folder can be deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using DataModel;
using DataModel.Repositories;
using MiddlewareServer;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Device;
using Service.Middleware;
using Service.Middleware.Model;
using Service.TemperatureMonitor;
using Xunit;

namespace Kiosk.Tests
{
    // Runs MiddlewareClient and MiddlewareService against the back-office stand-in, started in-process on a free loopback port.
    public class MiddlewareTests : IDisposable
    {
        /// <summary>
        /// Seed data for the server. KIOSK-001 with key-001 has a pending SoftReboot command.
        /// Product 1001 sits in slot A1 of the Cooler area and carries barcodes and a category,
        /// while product 2001 has neither an area nor a category. Promotion 7 covers 1001 only. The
        /// tests' expectations for product order, areas, the SoftReboot event and the single
        /// promotion all come from these values.
        /// </summary>
        private const string Data = @"{
  ""equipment"": [ { ""Name"": ""KIOSK-001"", ""ApiKey"": ""key-001"", ""Command"": ""SoftReboot"" } ],
  ""products"": [
    { ""Id"": 1, ""Code"": ""1001"", ""Name"": ""Water"", ""Price"": 1.50, ""Barcodes"": ""0123,0456"", ""Category"": ""Drinks"" },
    { ""Id"": 2, ""Code"": ""2001"", ""Name"": ""Granola"", ""Price"": 1.75 } ],
  ""planogram"": [ { ""Slot"": ""A1"", ""ProductCode"": ""1001"", ""Area"": ""Cooler"", ""Capacity"": 10 } ],
  ""promotions"": [ { ""Id"": 7, ""Name"": ""2 waters for 2.50"", ""PromotionTypeId"": 0, ""Amount"": 2.50, ""Quantity"": 2, ""ProductCodes"": [ ""1001"" ] } ]
}";

        private readonly string folder;
        private readonly string dataFile;
        private readonly string url;
        private readonly Server server;

        public MiddlewareTests()
        {
            // A GUID in the folder name keeps repeated or parallel runs from sharing the data file
            // or the kiosk.sqlite database placed beside it.
            folder = Path.Combine(Path.GetTempPath(), "MiddlewareTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            dataFile = Path.Combine(folder, "middleware.json");
            File.WriteAllText(dataFile, Data);
            url = $"http://127.0.0.1:{FreePort()}/";
            server = new Server(url, dataFile);
            // The server is started in the constructor so it is listening before any test builds a
            // client or service against this URL.
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
            // Microsoft.Data.Sqlite pools connections, and a pooled connection keeps kiosk.sqlite
            // open; clearing the pools first lets the recursive delete remove it.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            // A file still held open makes Directory.Delete throw IOException, which is swallowed
            // so cleanup cannot fail a test that already passed.
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Asks the OS for a free loopback port by binding port 0, reads the port it chose and
        /// releases it. The caller can then bind that port, as the server does, or leave it unbound
        /// so connections are refused, as the nobodyListening client needs.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Re-reads the whole data file on each call and returns the named top-level array, so the
        /// result reflects everything the server has written so far; a key not present gives null.
        /// </summary>
        private JsonNode Stored(string list)
        {
            return JsonNode.Parse(File.ReadAllText(dataFile))[list];
        }

        /// <summary>
        /// Builds a MiddlewareService over a SQLite file in the test folder. Stored products go in
        /// first, then the settings the service reads (server URL, API key, kiosk name, intervals
        /// and one temperature monitor), and only then are the dependent services created.
        /// Configuration and repository are returned as well, so tests can check what the service
        /// changed in them.
        /// </summary>
        private (ConfigurationService, EquipmentRepositorySqlite, MiddlewareService) CreateService(string apiKey, string name, params Product[] stored)
        {
            var repository = new EquipmentRepositorySqlite($"Data Source={Path.Combine(folder, "kiosk.sqlite")}");
            repository.UpsertProducts(stored.ToList());
            var configuration = new ConfigurationService("DISCOVER-TEST", repository);
            configuration.SaveToDB(SettingNames.MIDDLEWARE_MIDDLEWAREURI, url);
            configuration.SaveToDB(SettingNames.MIDDLEWARE_MIDDLEWAREAPIKEY, apiKey);
            configuration.SaveToDB(SettingNames.NAME, name);
            // Heartbeats and posts every tenth of a second keep the WaitUntil loops short. The
            // one-hour update interval means no second product update falls due within a test's
            // 20-second waits.
            configuration.SaveToDB(SettingNames.MIDDLEWARE_HEARTBEATINTERVALSECONDS, "0.1");
            configuration.SaveToDB(SettingNames.MIDDLEWARE_POSTINTERVALSECONDS, "0.1");
            configuration.SaveToDB(SettingNames.MIDDLEWARE_UPDATEINTERVALSECONDS, "3600");
            configuration.SaveToDB(SettingNames.TEMPERATUREMONITOR_MONITORS, "[{'Id':1,'Areas':'Cooler','Max':41}]");
            var deviceService = new DeviceService();
            var temperatureMonitorService = new TemperatureMonitorService(deviceService, configuration, repository);
            var creditHandlerService = new CreditHandlerService(deviceService, configuration, repository);
            var service = new MiddlewareService(deviceService, temperatureMonitorService, creditHandlerService, configuration, repository, MiddlewareVersion.MODEL16);
            return (configuration, repository, service);
        }

        /// <summary>
        /// Polls the condition every 50 ms and gives up after 20 seconds, returning false so the
        /// caller's Assert.True fails instead of the test hanging.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 20000)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// A client with the right key succeeds at getting products, posting sales and pinging. A
        /// wrong key and a port nobody listens on show how failures surface: null results, a false
        /// ping and the Unauthorized event, with no exception reaching the test.
        /// </summary>
        [Fact]
        public void ClientCallsGetPostPingAndReportFailures()
        {
            var client = new MiddlewareClient(url, "key-001");

            Assert.Equal(new[] { "1001", "2001" }, client.GetProducts(null, "KIOSK-001").Select(p => p.Code));
            Assert.True(client.PostSales(null, "KIOSK-001", new List<SaleDTO> { new SaleDTO { TransactionId = "T-1", GrandTotal = 1.50m } }));
            // The posted sale must appear in the server's data file, not just make PostSales
            // return true.
            Assert.Equal("T-1", (string)Stored("sales")[0]["TransactionId"]);
            Assert.True(client.Ping(null, "KIOSK-001"));

            var wrongKey = new MiddlewareClient(url, "wrong-key");
            bool unauthorized = false;
            wrongKey.Unauthorized += (sender, e) => unauthorized = true;
            Assert.Null(wrongKey.GetProducts(null, "KIOSK-001"));
            Assert.True(unauthorized);

            // FreePort released this port, so nothing listens there and the connection is refused.
            var nobodyListening = new MiddlewareClient($"http://127.0.0.1:{FreePort()}/", "key-001");
            Assert.Null(nobodyListening.GetProducts(null, "KIOSK-001"));
            Assert.False(nobodyListening.Ping(null, "KIOSK-001"));
        }

        /// <summary>
        /// The service starts with no API key. The test expects the server to grant one and rename
        /// the kiosk KIOSK-002, then the product download to replace the stored catalogue. Product
        /// 9999 is dropped, leaving 2 products; 1001 takes the Cooler area from the planogram and
        /// that area's lock; 2001 loses its Cooler lock.
        /// </summary>
        [Fact]
        public void ProvisioningGrantsAKeyThenProductsFillTheRepository()
        {
            // What the kiosk holds from before: a Cooler locked over a granola the back office has moved out of it,
            // a product and a banner the back office no longer has
            var (configuration, repository, service) = CreateService("", "DISCOVER-TEST",
                new Product { Code = "2001", Name = "Granola", Price = 1.75m, Area = "Cooler", TempLock = true },
                new Product { Code = "9999", Name = "Gone", Price = 3.00m, Area = "Cooler", TempLock = true });
            var productUpdate = new ManualResetEventSlim();
            var advertisementUpdate = new ManualResetEventSlim();
            service.ProductUpdate += (sender, e) => productUpdate.Set();
            service.AdvertisementUpdate += (sender, e) => advertisementUpdate.Set();
            // DateTime.MinValue in UTC stands for no product update yet, and the NotEqual check
            // after Start relies on that.
            Assert.Equal(DateTime.MinValue.ToUniversalTime(), service.LastProductUpdate);
            // The server's data has no advertisements, so the advertisement update is expected to
            // remove this banner, leaving GetAdvertisements empty.
            repository.UpsertAdvertisement(new Advertisement { Id = 99, Title = "Old banner", DataFileGuid = "old" });

            service.Start();

            // The checks that follow read the repository at once, so they depend on ProductUpdate
            // being raised after the products are stored.
            Assert.True(productUpdate.Wait(20000));
            Assert.False(string.IsNullOrEmpty(configuration.GetValue(SettingNames.MIDDLEWARE_MIDDLEWAREAPIKEY)));
            Assert.Equal("KIOSK-002", configuration.GetValue(SettingNames.NAME));
            Assert.NotEqual(DateTime.MinValue.ToUniversalTime(), service.LastProductUpdate);
            var water = repository.GetProduct("1001");
            Assert.Equal(1.50m, water.Price);
            Assert.Equal("Cooler", water.Area);
            Assert.Equal("0123,0456", water.Barcodes);
            Assert.True(water.TempLock);   // added to the locked Cooler
            Assert.False(repository.GetProduct("2001").TempLock);
            Assert.Equal(2, repository.GetProducts().Count);
            Assert.True(advertisementUpdate.Wait(20000));
            Assert.Empty(repository.GetAdvertisements());
            Assert.Equal(string.Empty, repository.GetProduct("2001").Category);   // sent without a category
            // Promotion 7 arrives with its single product code, 1001.
            var promotion = Assert.Single(repository.GetPromotions());
            Assert.Equal("1001", Assert.Single(promotion.PromotionProducts).ProductCode);
            // The heartbeat runs on its own interval with no event to wait on, so it is polled
            // for.
            Assert.True(WaitUntil(() => service.LastHeartbeat != DateTime.MinValue.ToUniversalTime()));
            Assert.False(service.Unauthorized);
        }

        /// <summary>
        /// Each kind of unposted record is queued locally before Start. The service must clear all
        /// four queues, and the server's data file must then hold each record with its fields
        /// intact. KIOSK-001's pending SoftReboot command in Data is expected to reach the test as
        /// the SoftReboot event.
        /// </summary>
        [Fact]
        public void SalesReloadsMessagesAndEventsReachTheServerAndAreMarkedPosted()
        {
            var (_, repository, service) = CreateService("key-001", "KIOSK-001");
            repository.AddSale(new Sale
            {
                TransactionId = "T-100",
                TransactionDate = DateTime.Now,
                PaymentTypeId = PaymentTypes.Cash,
                GrandTotal = 3.00m,
                SaleItems = { new SaleItem { ProductCode = "1001", ProductName = "Water", Quantity = 2, Price = 1.50m } }
            });
            repository.AddMessage(MessageTypes.Receipt_EMail, "someone@example.com", "Your receipt", "Thank you");
            repository.AddReload(new Reload { TransactionId = "R-7", TransactionDate = DateTime.Now, Amount = 5m, TransactionMethod = TransactionMethod.Cash, AccountId = "A-1" });
            repository.AddEvent("OutOfService", "Kiosk set out of service");
            var softReboot = new ManualResetEventSlim();
            service.SoftReboot += (sender, e) => softReboot.Set();

            service.Start();

            // All four unposted lists are checked in one condition, so the wait ends only once
            // every kind has been marked posted.
            Assert.True(WaitUntil(() => repository.GetUnpostedSales().Count == 0 && repository.GetUnpostedMessages().Count == 0
                && repository.GetUnpostedReloads().Count == 0 && repository.GetUnpostedEvents().Count == 0));
            var sale = Stored("sales")[0];
            Assert.Equal("T-100", (string)sale["TransactionId"]);
            // A Quantity of 2 on the first item shows the sale items travel with the sale.
            Assert.Equal(2, (int)sale["SaleItems"][0]["Quantity"]);
            Assert.Equal("someone@example.com", (string)Stored("messages")[0]["Recipient"]);
            Assert.Equal("R-7", (string)Stored("reloads")[0]["TransactionId"]);
            Assert.Equal("OutOfService", (string)Stored("events")[0]["EventType"]);
            Assert.True(softReboot.Wait(20000));
        }

        /// <summary>
        /// Two uncollected bills of 5 and 10 make a collection totalling 15, which moves the
        /// last-collection date and empties the uncollected list. A second PostCollection with
        /// nothing left to collect leaves the date alone and adds no second collection on the
        /// server.
        /// </summary>
        [Fact]
        public void PostCollectionMovesTheLastCollectionDate()
        {
            var (_, repository, service) = CreateService("key-001", "KIOSK-001");
            repository.UpsertBills(new List<Bill>
            {
                new Bill { TransactionId = "T-1", Denomination = 5m, AcceptedDate = DateTime.Now },
                new Bill { TransactionId = "T-2", Denomination = 10m, AcceptedDate = DateTime.Now }
            });
            var before = repository.GetLastCollection();

            service.PostCollection();

            var after = repository.GetLastCollection();
            Assert.NotEqual(before, after);
            Assert.Empty(repository.GetUncollectedBills());
            Assert.Equal(15m, (decimal)Stored("collections")[0]["Total"]);

            service.PostCollection();

            Assert.Equal(after, repository.GetLastCollection());
            Assert.Single(Stored("collections").AsArray());
        }
    }
}
