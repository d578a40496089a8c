/*
 * Polls a sensor board on a timer and locks product areas after a sustained over-temperature. The
 * constructor builds five monitors from a JSON setting and restores locks from products that are
 * already temp-locked. Start fetches the board and starts the timer. When a reading first exceeds
 * Max, each check records a per-monitor deadline in lockTimes, and once that deadline passes it
 * locks the monitor and its areas' products. The Locked flags and lockTimes are shared with
 * ResetTempSensorLock, and monitorLock guards them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataModel.Repositories;
using Newtonsoft.Json;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Device;

namespace Service.TemperatureMonitor
{
    /// <summary>
    /// Watches the sensor board. A monitor whose temperature stays above its maximum for its shutdown minutes is locked,
    /// and the products of its areas with it, until an operator resets it.
    /// </summary>
    public class TemperatureMonitorService : ITemperatureMonitorService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private const int MonitorCount = 5;

        private readonly IDeviceService deviceService;
        private readonly IConfigurationService configurationService;
        private readonly IEquipmentRepository repository;
        private readonly List<TemperatureMonitor> monitors;
        /// <summary>
        /// Holds the deadline of each monitor that is counting down toward a lock; a monitor with
        /// no entry is not counting.
        /// </summary>
        private readonly Dictionary<int, DateTime> lockTimes = new Dictionary<int, DateTime>();
        private readonly object monitorLock = new object();

        private ISensorBoard sensorBoard;
        private Timer timer;

        public event EventHandler ServiceStarted;
        public event EventHandler<int> CountDownStart;
        public event EventHandler<int> TemperatureLocked;

        public IEnumerable<TemperatureMonitor> TemperatureMonitors => monitors;

        public TemperatureMonitorService(IDeviceService deviceService, IConfigurationService configurationService, IEquipmentRepository repository)
        {
            this.deviceService = deviceService;
            this.configurationService = configurationService;
            this.repository = repository;

            List<TemperatureMonitor> configured = new List<TemperatureMonitor>();
            try
            {
                // A missing setting reads as an empty array; text that fails to parse is logged
                // and leaves every monitor unconfigured.
                configured = JsonConvert.DeserializeObject<List<TemperatureMonitor>>(configurationService.GetValue(SettingNames.TEMPERATUREMONITOR_MONITORS) ?? "[]");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "TemperatureMonitorService - invalid monitor settings, no monitor configured");
            }
            // Ids are always 1 to 5. For example, settings holding monitors 2 and 4 give five
            // monitors, where 1, 3 and 5 are new ones with Max 0 that the check skips. Ids outside
            // 1 to 5 are dropped, and among duplicates the first wins.
            monitors = Enumerable.Range(1, MonitorCount)
                .Select(id => configured.FirstOrDefault(m => m.Id == id) ?? new TemperatureMonitor { Id = id })
                .ToList();

            // The products keep their lock over a restart: a monitor whose areas hold locked products starts locked.
            List<string> lockedAreas = repository.GetProducts().Where(p => p.TempLock).Select(p => p.Area).ToList();
            // Areas match by exact name, so any one temp-locked product in any of a monitor's
            // areas locks it, and an area listed by two monitors locks both.
            monitors.ForEach(m => m.Locked = m.AreaNames.Any(lockedAreas.Contains));
        }

        public void Start()
        {
            sensorBoard = deviceService.GetDevice<ISensorBoard>();
            int interval = configurationService.GetValue(SettingNames.TEMPERATUREMONITOR_INTERVALMILLISECONDS, 10000);
            // The first check comes one interval after Start, not at once; keeping the timer in a
            // field stops it from being collected.
            timer = new Timer(CheckTemperatures, null, interval, interval);

            logger.Info($"TemperatureMonitorService Start - checking every {interval} ms");
            ServiceStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The temperatures (°F, offset applied) of sensors 1-5; null where there is no reading.
        /// </summary>
        public Dictionary<int, decimal?> GetTemperatures()
        {
            Dictionary<int, decimal?> readings = sensorBoard?.GetTemperatures(new Dictionary<int, decimal?>()) ?? new Dictionary<int, decimal?>();
            // Example: a raw 38.5 with Offset 2 returns 40.5. A missing or null reading stays
            // null, as does every reading before Start, when the board is still null. The result
            // always has keys 1 to 5.
            return monitors.ToDictionary(m => m.Id, m => readings.TryGetValue(m.Id, out decimal? t) && t.HasValue ? t + m.Offset : null);
        }

        public void ResetTempSensorLock(int id)
        {
            lock (monitorLock)
            {
                TemperatureMonitor monitor = monitors.First(m => m.Id == id);
                logger.Info($"TemperatureMonitorService - monitor {id} unlocked ({monitor.Areas})");
                monitor.Locked = false;
                // Dropping any pending deadline means a monitor still over its maximum starts a
                // fresh countdown on the next check.
                lockTimes.Remove(id);
                foreach (string area in monitor.AreaNames)
                {
                    repository.SetTempLock(area, false);
                }
            }
        }

        private void CheckTemperatures(object state)
        {
            List<int> started = new List<int>();
            List<int> locked = new List<int>();

            try
            {
                Dictionary<int, decimal?> temperatures = GetTemperatures();
                lock (monitorLock)
                {
                    // A locked monitor is not checked at all and stays locked, whatever its
                    // temperature, until it is reset.
                    foreach (TemperatureMonitor monitor in monitors.Where(m => m.Max > 0 && !m.Locked))
                    {
                        // A null reading makes this lifted comparison false, so it falls to the
                        // else branch and cancels any countdown.
                        if (temperatures[monitor.Id] > monitor.Max)
                        {
                            if (!lockTimes.TryGetValue(monitor.Id, out DateTime lockTime))
                            {
                                logger.Warn($"TemperatureMonitorService - monitor {monitor.Id} at {temperatures[monitor.Id]}°F over {monitor.Max}°F, locking in {monitor.Shutdown} min");
                                // Example: with Shutdown 5, first seen over at 10:00:00, the
                                // monitor locks on the first check at or after 10:05:00; with
                                // Shutdown 0 it locks on the next check that is still over.
                                lockTimes[monitor.Id] = DateTime.Now.AddMinutes(monitor.Shutdown);
                                started.Add(monitor.Id);
                            }
                            else if (DateTime.Now >= lockTime)
                            {
                                logger.Error($"TemperatureMonitorService - monitor {monitor.Id} locked, areas {monitor.Areas}");
                                lockTimes.Remove(monitor.Id);
                                monitor.Locked = true;
                                foreach (string area in monitor.AreaNames)
                                {
                                    repository.SetTempLock(area, true);
                                }
                                locked.Add(monitor.Id);
                            }
                        }
                        else
                        {
                            // One reading at or below the maximum cancels the countdown, so the
                            // next rise starts over and raises CountDownStart again.
                            lockTimes.Remove(monitor.Id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are swallowed so the timer keeps firing; monitors handled before the
                // failure still get their events below.
                logger.Error(ex, "TemperatureMonitorService - temperature check failed");
            }

            // The operator menu counts down (Shutdown - 1) minutes plus these seconds.
            started.ForEach(id => CountDownStart?.Invoke(this, 60));
            // Events are raised after the lock is released, on the timer's thread-pool thread, so
            // handlers that touch the UI must dispatch.
            locked.ForEach(id => TemperatureLocked?.Invoke(this, id));
        }
    }
}
