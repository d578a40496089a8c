/*
 * Synchronises the kiosk with a back office through MiddlewareClient. Start sets up three
 * self-rescheduling timers. The heartbeat job provisions an API key while none is stored and
 * otherwise runs the command the server returns. The update job replaces products, images,
 * promotions and advertisements in the repository, pushes metadata and fetches weather. The post
 * job sends unposted sales, reloads, messages and events and marks each batch posted once it is
 * accepted. Timed jobs and jobs started through the public methods all run through Run, which
 * holds one lock and logs exceptions, so no two jobs use the client at once.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common;
using DataModel;
using DataModel.Repositories;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler;
using Service.Device;
using Service.Middleware.Model;
using Service.TemperatureMonitor;

namespace Service.Middleware
{
    // Drives MiddlewareClient: provisioning, heartbeat, catalogue and ad sync into the repository, and posting of what the kiosk recorded.
    public class MiddlewareService : IMiddlewareService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used when the URI setting returns null.
        /// </summary>
        private const string DefaultUri = "http://127.0.0.1:5080/";

        public event EventHandler ServiceStarted;
        public event EventHandler ProductUpdate;
        public event EventHandler AdvertisementUpdate;
        public event EventHandler SoftReboot;
        public event EventHandler Reboot;

        private readonly IDeviceService deviceService;
        private readonly ITemperatureMonitorService temperatureMonitorService;
        private readonly IConfigurationService configurationService;
        private readonly IEquipmentRepository repository;
        private readonly MiddlewareVersion middlewareVersion;

        // MiddlewareClient is not thread safe: every job runs under this lock.
        private readonly object clientLock = new object();
        /// <summary>
        /// Replaced by CreateClient during provisioning, which runs inside the lock.
        /// </summary>
        private MiddlewareClient client;
        /// <summary>
        /// The three timer fields keep each timer referenced; each timer fires once per run and
        /// reschedules itself.
        /// </summary>
        private Timer heartbeatTimer;
        private Timer updateTimer;
        private Timer postTimer;

        public string ActivationCode { get; private set; }
        public bool Unauthorized { get; private set; }
        /// <summary>
        /// Keeps its initial value until the first successful product sync; LastHeartbeat likewise
        /// waits for the first successful heartbeat.
        /// </summary>
        public DateTime LastProductUpdate { get; private set; } = DateTime.MinValue.ToUniversalTime();
        public DateTime LastHeartbeat { get; private set; } = DateTime.MinValue.ToUniversalTime();
        /// <summary>
        /// Holds the last non-null weather result; a failed fetch keeps the previous value.
        /// </summary>
        public WeatherDTO Weather { get; private set; }

        public MiddlewareService(IDeviceService deviceService, ITemperatureMonitorService temperatureMonitorService, ICreditHandlerService creditHandlerService,
            IConfigurationService configurationService, IEquipmentRepository repository, MiddlewareVersion middlewareVersion)
        {
            this.deviceService = deviceService;
            this.temperatureMonitorService = temperatureMonitorService;
            this.configurationService = configurationService;
            this.repository = repository;
            this.middlewareVersion = middlewareVersion;
            CreateClient();
        }

        /// <summary>
        /// Read from configuration on every use, so a name saved during provisioning takes effect
        /// at once.
        /// </summary>
        private string Name => configurationService.GetValue(SettingNames.NAME);

        /// <summary>
        /// Heartbeat, UpdateAll and PostAll check this before doing their work; it turns true once
        /// any API key setting is non-empty.
        /// </summary>
        private bool Registered => !string.IsNullOrEmpty(configurationService.GetValue(SettingNames.MIDDLEWARE_MIDDLEWAREAPIKEY));

        // The client keeps the api key it was built with, so it is built again when provisioning grants one.
        private void CreateClient()
        {
            client = new MiddlewareClient(configurationService.GetValue(SettingNames.MIDDLEWARE_MIDDLEWAREURI) ?? DefaultUri,
                configurationService.GetValue(SettingNames.MIDDLEWARE_MIDDLEWAREAPIKEY) ?? string.Empty);
            // Any call the client reports as unauthorized sets the flag; a successful heartbeat or
            // product sync clears it.
            client.Unauthorized += (sender, e) => Unauthorized = true;
        }

        public void Start()
        {
            // Example: with the defaults passed here, heartbeat runs every 60 s, update every hour
            // and post every 30 s, each counted from the end of its previous run. All three first
            // run immediately.
            heartbeatTimer = StartTimer("Heartbeat", Heartbeat, SettingNames.MIDDLEWARE_HEARTBEATINTERVALSECONDS, 60);
            updateTimer = StartTimer("Update", UpdateAll, SettingNames.MIDDLEWARE_UPDATEINTERVALSECONDS, 3600);
            postTimer = StartTimer("Post", PostAll, SettingNames.MIDDLEWARE_POSTINTERVALSECONDS, 30);
            // Raised without waiting for the first runs, which happen on thread-pool threads.
            ServiceStarted?.Invoke(this, EventArgs.Empty);
        }

        // Runs the job now, then again the interval after each run ends (runs of one job never overlap).
        private Timer StartTimer(string jobName, Action job, string intervalSetting, double defaultSeconds)
        {
            var interval = TimeSpan.FromSeconds(configurationService.GetValue(intervalSetting, defaultSeconds));
            Timer timer = null;
            // Created disabled because the callback uses the timer variable; starting only after
            // the assignment keeps the callback from seeing null.
            timer = new Timer(state =>
            {
                Run(jobName, job);
                // Reached even when the job fails, because Run catches the exception.
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
            return timer;
        }

        private void Run(string jobName, Action job)
        {
            try
            {
                // Timed jobs and on-demand jobs share this lock, so a caller waits while another
                // job runs.
                lock (clientLock)
                {
                    job();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; callers get no failure signal.
                logger.Error(ex, $"Middleware job {jobName} failed");
            }
        }

        public void UpdateProducts()
        {
            // Returns immediately; the job is queued on the thread pool and waits for the lock
            // there. The other three Update methods work the same way.
            Task.Run(() => Run("UpdateProducts", DoUpdateProducts));
        }

        public void UpdateAdvertisements()
        {
            Task.Run(() => Run("UpdateAdvertisements", DoUpdateAdvertisements));
        }

        public void UpdateMetadata()
        {
            Task.Run(() => Run("UpdateMetadata", DoUpdateMetadata));
        }

        public void UpdateWeather()
        {
            Task.Run(() => Run("UpdateWeather", DoUpdateWeather));
        }

        // Synchronous: the operator menu compares repository.GetLastCollection() before and after.
        public void PostCollection()
        {
            Run("PostCollection", () =>
            {
                var bills = repository.GetUncollectedBills();
                if (bills.Count == 0)
                {
                    return;
                }

                // Example: uncollected bills of 5, 10 and 20 give Total 35 and three BillDTOs.
                var collection = new CollectionDTO
                {
                    CollectionDate = DateTime.Now,
                    Total = bills.Sum(b => b.Denomination),
                    Bills = bills.Select(b => new BillDTO { Denomination = b.Denomination, AcceptedDate = b.AcceptedDate, TransactionId = b.TransactionId }).ToList()
                };
                // AddCollection runs only when the post succeeds; otherwise the bills are not
                // recorded as collected.
                if (client.PostCashCollection(null, Name, collection))
                {
                    repository.AddCollection(collection.CollectionDate, bills);
                }
            });
        }

        private void Heartbeat()
        {
            // A kiosk without an API key tries to provision instead of sending a heartbeat.
            if (!Registered)
            {
                Provision();
                return;
            }

            string command;
            // On failure LastHeartbeat and Unauthorized keep their values and no command runs.
            if (client.Heartbeat(null, Name, out command))
            {
                LastHeartbeat = DateTime.Now;
                Unauthorized = false;
                // A null command becomes empty, and surrounding whitespace and double quotes are
                // stripped, so "\"Reboot\"" becomes Reboot.
                RunCommand((command ?? string.Empty).Trim().Trim('"'));
            }
        }

        // While the kiosk has no api key it asks for one; the back office answers with an activation code, and with the key and name once granted.
        private void Provision()
        {
            var response = client.PostProvision(null, new ProvisionRequestDTO
            {
                tag = Name,
                SerialNumber = SerialNumber.GetMacAddress(),
                IpAddress = deviceService.GetIpAddress(),
                Model = middlewareVersion.ToString()
            });
            // With no response the previous ActivationCode stays shown.
            if (response == null)
            {
                return;
            }

            // Each response replaces the code, even with null.
            ActivationCode = response.ActivationCode;
            if (!string.IsNullOrEmpty(response.ApiKey))
            {
                // The key is saved before CreateClient, because CreateClient reads the key from
                // configuration.
                configurationService.SaveToDB(SettingNames.MIDDLEWARE_MIDDLEWAREAPIKEY, response.ApiKey);
                if (!string.IsNullOrEmpty(response.Name))
                {
                    configurationService.SaveToDB(SettingNames.NAME, response.Name);
                }
                ActivationCode = null;
                // The client is rebuilt under the same lock, so later calls carry the new key and
                // no other job sees the old client in between.
                CreateClient();
                logger.Info($"Provisioned as {Name}");
                // The full sync runs at once inside this heartbeat instead of waiting for the
                // update timer.
                UpdateAll();
            }
        }

        private void RunCommand(string command)
        {
            // Matching ignores case. Commands run synchronously inside the heartbeat's lock, and
            // the reboot events are raised on the timer's pool thread while that lock is held.
            switch (command.ToUpperInvariant())
            {
                case "":
                    break;
                case "SOFTREBOOT":
                    SoftReboot?.Invoke(this, EventArgs.Empty);
                    break;
                case "REBOOT":
                    Reboot?.Invoke(this, EventArgs.Empty);
                    break;
                case "UPDATEPRODUCTS":
                    DoUpdateProducts();
                    break;
                case "UPDATEADVERTISEMENTS":
                    DoUpdateAdvertisements();
                    break;
                case "UPDATEMETADATA":
                    DoUpdateMetadata();
                    break;
                case "UPDATEWEATHER":
                    DoUpdateWeather();
                    break;
                default:
                    // Unknown commands are only logged.
                    logger.Warn($"Unknown heartbeat command: {command}");
                    break;
            }
        }

        /// <summary>
        /// The steps run in order; an exception in one skips the rest, and Run catches it.
        /// </summary>
        private void UpdateAll()
        {
            if (!Registered)
            {
                return;
            }
            DoUpdateProducts();
            DoUpdateAdvertisements();
            DoUpdateMetadata();
            DoUpdateWeather();
        }

        private void DoUpdateProducts()
        {
            var name = Name;
            var products = client.GetProducts(null, name);
            // A null product list ends the sync with the repository, LastProductUpdate and
            // Unauthorized unchanged.
            if (products == null)
            {
                return;
            }

            // Maps each product code to the Area of its first slot that has both values; slots
            // (A1, COKE, Fridge) and (A2, COKE, Shelf) give COKE to Fridge.
            var areas = client.GetPlanograms(null, name).Where(s => !string.IsNullOrEmpty(s.ProductCode) && !string.IsNullOrEmpty(s.Area))
                .GroupBy(s => s.ProductCode).ToDictionary(g => g.Key, g => g.First().Area);
            // The displayogram lays out the product buttons: a product placed on it is a hot button.
            var buttons = client.GetDisplayograms(null, name).Where(d => !string.IsNullOrEmpty(d.ProductCode))
                .GroupBy(d => d.ProductCode).ToDictionary(g => g.Key, g => g.First().Position.ToString());

            // The planogram area, when present, overrides the product's own Area. TempLock is true
            // when any locked temperature monitor lists that area. Null Name, Barcodes and
            // Category become empty strings.
            repository.ReplaceProducts(products.Select(p => new Product
            {
                Id = p.Id,
                Code = p.Code,
                Name = p.Name ?? string.Empty,
                Price = p.Price,
                Barcodes = p.Barcodes ?? string.Empty,
                HotButton = string.IsNullOrEmpty(p.HotButton) && buttons.ContainsKey(p.Code) ? buttons[p.Code] : p.HotButton,
                TempLock = temperatureMonitorService.TemperatureMonitors.Any(m => m.Locked && m.AreaNames.Contains(areas.ContainsKey(p.Code) ? areas[p.Code] : p.Area)),
                Area = areas.ContainsKey(p.Code) ? areas[p.Code] : p.Area,
                Category = p.Category ?? string.Empty,
                TaxRate = p.TaxRate,
                Deposit = p.Deposit,
                Discount = p.Discount,
                Fee = p.Fee,
                Description = p.Description
            }).ToList());

            foreach (var image in client.GetProductImages(null, name))
            {
                // Without a guid the id is built from product code and image type, for example
                // COKE_Large.
                var fileId = string.IsNullOrEmpty(image.DataFileGuid) ? $"{image.ProductCode}_{image.ImageType}" : image.DataFileGuid;
                if (image.Data != null)
                {
                    repository.UpsertDataFile(new DataFile { Id = fileId, Data = image.Data, Created = image.Modified, LastAccessed = DateTime.Now });
                }
                else
                {
                    // Already-held files are not downloaded again.
                    FetchDataFile(fileId);
                }
                // The image row is written even if the download returned nothing, pointing at the
                // id.
                repository.UpsertProductImage(new ProductImage { ProductCode = image.ProductCode, ImageType = image.ImageType, DataFileGuid = fileId });
            }

            // PromotionTypeId is cast without a check, so an id outside PromotionTypes becomes an
            // unnamed value.
            repository.ReplacePromotions(client.GetPromotions(name).Select(p => new Promotion
            {
                Id = p.Id,
                Name = p.Name,
                PromotionTypeId = (PromotionTypes)p.PromotionTypeId,
                StartDate = p.StartDate,
                EndDate = p.EndDate,
                Amount = p.Amount,
                Percent = p.Percent,
                Quantity = p.Quantity,
                PromotionProducts = p.ProductCodes.Select(c => new PromotionProduct { ProductCode = c }).ToList()
            }).ToList());

            // Reached only after products, images and promotions have all been written.
            LastProductUpdate = DateTime.Now;
            Unauthorized = false;
            ProductUpdate?.Invoke(this, EventArgs.Empty);
        }

        private void DoUpdateAdvertisements()
        {
            var advertisements = client.GetAdvertisements(null, Name);
            if (advertisements == null)
            {
                return;
            }

            repository.ReplaceAdvertisements(advertisements.Select(ad =>
            {
                // Each ad's file is fetched while the list is built, so ReplaceAdvertisements runs
                // after every download.
                FetchDataFile(ad.DataFileGuid);
                AdvertisementTypes type;
                // Matching ignores case; an unknown type leaves the value 0, the enum's default.
                Enum.TryParse(ad.AdvertisementType, true, out type);
                return new Advertisement
                {
                    Id = ad.Id,
                    Title = ad.Title,
                    Description = ad.Description,
                    AdvertisementType = type,
                    DataFileGuid = ad.DataFileGuid,
                    StartDate = ad.StartDate,
                    EndDate = ad.EndDate,
                    HomeScreen = ad.HomeScreen,
                    ScreenSaver = ad.ScreenSaver,
                    FullScreen = ad.FullScreen,
                    ShowTitle = ad.ShowTitle
                };
            }).ToList());
            AdvertisementUpdate?.Invoke(this, EventArgs.Empty);
        }

        // Downloads a data file the repository does not hold yet.
        private void FetchDataFile(string fileId)
        {
            // Empty ids are skipped, and a file the repository already holds is never refreshed
            // from the server.
            if (string.IsNullOrEmpty(fileId) || repository.GetDataFile(fileId) != null)
            {
                return;
            }
            var file = client.GetFile(null, Name, fileId);
            // When nothing comes back, nothing is stored and the next sync tries again, since
            // GetDataFile still misses.
            if (file != null)
            {
                repository.UpsertDataFile(new DataFile { Id = fileId, Data = file.Data, Created = file.Created, LastAccessed = DateTime.Now });
            }
        }

        private void DoUpdateMetadata()
        {
            // Temperatures are ordered by key so their positions stay stable between reports, and
            // a null reading is sent as 0. KioskBuild is null when there is no entry assembly. The
            // result of the call is ignored.
            client.MetadataUpdate(null, Name, new MetadataDTO
            {
                Name = Name,
                SerialNumber = SerialNumber.GetMacAddress(),
                IpAddress = deviceService.GetIpAddress(),
                TeamViewerId = deviceService.GetTeamViewerId().ToString(),
                KioskBuild = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(),
                CreditHandler = configurationService.GetValue(SettingNames.CREDITHANDLER_CLIENT),
                Model = middlewareVersion.ToString(),
                Temperatures = temperatureMonitorService.GetTemperatures().OrderBy(t => t.Key).Select(t => t.Value ?? 0m).ToList()
            });
        }

        private void DoUpdateWeather()
        {
            var weather = client.GetWeather(null, Name);
            if (weather != null)
            {
                Weather = weather;
            }
        }

        // Posts the sales, reloads, messages and events the repository holds, and marks each batch posted when the server took it.
        private void PostAll()
        {
            // The whole post job is skipped until provisioning stores an API key.
            if (!Registered)
            {
                return;
            }
            var name = Name;

            var sales = repository.GetUnpostedSales();
            // Each batch is marked posted only when its post returns true. A failed batch stays
            // unposted while the other kinds still post.
            if (sales.Count > 0 && client.PostSales(null, name, sales.Select(ToSaleDTO).ToList()))
            {
                repository.MarkSalesPosted(sales);
            }

            var reloads = repository.GetUnpostedReloads();
            if (reloads.Count > 0 && client.PostReloads(null, name, reloads.Select(r => new ReloadDTO
            {
                TransactionId = r.TransactionId,
                TransactionDate = r.TransactionDate,
                Amount = r.Amount,
                TransactionMethod = r.TransactionMethod.ToString(),
                AccountId = r.AccountId
            }).ToList()))
            {
                repository.MarkReloadsPosted(reloads);
            }

            var messages = repository.GetUnpostedMessages();
            // A message with a sale carries the full sale, built by ToSaleDTO.
            if (messages.Count > 0 && client.PostMessages(null, name, messages.Select(m => new MessageDTO
            {
                MessageType = m.MessageType.ToString(),
                Recipient = m.Recipient,
                Subject = m.Subject,
                Body = m.Body,
                Sale = m.Sale == null ? null : ToSaleDTO(m.Sale),
                DataFileGuid = m.DataFileGuid,
                Created = m.Created
            }).ToList()))
            {
                repository.MarkMessagesPosted(messages);
            }

            var events = repository.GetUnpostedEvents();
            if (events.Count > 0 && client.PostEvents(null, name, events.Select(e => new EventDTO
            {
                EventType = e.EventType,
                Description = e.Description,
                Timestamp = e.Created
            }).ToList()))
            {
                repository.MarkEventsPosted(events);
            }
        }

        /// <summary>
        /// Shared by sales and messages; the payment type is sent as its integer value.
        /// </summary>
        private static SaleDTO ToSaleDTO(Sale sale)
        {
            return new SaleDTO
            {
                TransactionId = sale.TransactionId,
                TransactionDate = sale.TransactionDate,
                PaymentTypeId = (int)sale.PaymentTypeId,
                GrandTotal = sale.GrandTotal,
                SaleItems = sale.SaleItems.Select(i => new SaleItemDTO
                {
                    ProductCode = i.ProductCode,
                    ProductName = i.ProductName,
                    Quantity = i.Quantity,
                    Price = i.Price,
                    Tax = i.Tax,
                    Deposit = i.Deposit,
                    Discount = i.Discount,
                    Fee = i.Fee
                }).ToList()
            };
        }
    }
}
