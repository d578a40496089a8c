/*
 * In Start, subscribes to the alert events of the listed device kinds that the device service
 * returns, to the temperature monitor's lock event and to the session's activity alerts. Each
 * handler builds a subject and a body and passes them to AddAlert. AddAlert logs the alert and
 * stores it as a Warning message with an empty recipient, so all three sources share one path into
 * the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using DataModel.Repositories;
using NLog;
using Service.CreditHandler;
using Service.Device;
using Service.Session;
using Service.TemperatureMonitor;

namespace Service.Alert
{
    /// <summary>
    /// Turns device alerts, temperature locks and the session's alerts into Warning messages in the repository,
    /// which the middleware service posts to the back office.
    /// </summary>
    public class AlertService : IAlertService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IDeviceService deviceService;
        private readonly ITemperatureMonitorService temperatureMonitorService;
        private readonly ISessionService sessionService;
        private readonly IEquipmentRepository repository;

        public event EventHandler ServiceStarted;

        public AlertService(IDeviceService deviceService, ITemperatureMonitorService temperatureMonitorService, ISessionService sessionService,
            ICreditHandlerService creditHandlerService, IEquipmentRepository repository)
        {
            this.deviceService = deviceService;
            this.temperatureMonitorService = temperatureMonitorService;
            this.sessionService = sessionService;
            this.repository = repository;
        }

        public void Start()
        {
            List<IDevice> devices = new List<IDevice>
            {
                deviceService.GetDevice<IBarcodeScanner>(),
                deviceService.GetDevice<IBillValidator>(),
                deviceService.GetDevice<ICamera>(),
                deviceService.GetDevice<ICastlesTerminal>(),
                deviceService.GetDevice<IFingerprintScanner>(),
                deviceService.GetDevice<IMagneticStripeReader>(),
                deviceService.GetDevice<INayaxTerminal>(),
                deviceService.GetDevice<IRfidReader>(),
                deviceService.GetDevice<ISensorBoard>(),
                deviceService.GetDevice<IUcb>(),
            };
            // Null entries are skipped, and Distinct keeps one entry per object, so a device
            // returned under several interfaces is subscribed only once and each of its alerts is
            // stored once.
            foreach (IDevice device in devices.Where(d => d != null).Distinct())
            {
                device.DeviceAlert += Device_DeviceAlert;
            }
            // Each call to Start attaches these handlers again, so a second call would store every
            // alert twice.
            temperatureMonitorService.TemperatureLocked += TemperatureMonitorService_TemperatureLocked;
            sessionService.ActivityAlertRaised += SessionService_ActivityAlertRaised;

            logger.Info("AlertService Start");
            // This is raised only after every handler is attached, so alerts are already captured
            // when listeners hear that the service started.
            ServiceStarted?.Invoke(this, EventArgs.Empty);
        }

        private void Device_DeviceAlert(object sender, DeviceAlertArgs e)
        {
            // The sender's class name goes before the message: a sender of class Reader with
            // message "Jam" gives the body "Reader: Jam".
            AddAlert(e.Subject, $"{sender.GetType().Name}: {e.Message}");
        }

        private void TemperatureMonitorService_TemperatureLocked(object sender, int id)
        {
            // First throws InvalidOperationException when no monitor has this id, and that
            // exception goes back to the code that raised TemperatureLocked.
            var monitor = temperatureMonitorService.TemperatureMonitors.First(m => m.Id == id);
            AddAlert("TemperatureLock", $"Temperature monitor {id} over {monitor.Max}°F for {monitor.Shutdown} min, products locked in {monitor.Areas}");
        }

        private void SessionService_ActivityAlertRaised(object sender, SessionAlertEventArgs e)
        {
            AddAlert(e.Subject, e.Message);
        }

        private void AddAlert(string subject, string body)
        {
            logger.Warn($"AlertService - {subject}: {body}");
            try
            {
                repository.AddMessage(MessageTypes.Warning, string.Empty, subject, body ?? string.Empty);
            }
            catch (Exception ex)
            {
                // Storage failures are logged and swallowed, so a repository error never reaches
                // the device, monitor or session code that raised the event.
                logger.Error(ex, "AlertService - the alert could not be stored");
            }
        }
    }
}
