/*
 * Keeps the kiosk's devices, which are looked up by interface: devices are added, started
 * together, then fetched with GetDevice<T>. Every access to the list goes through its lock, so
 * devices can be added and looked up from other threads. It also reads two machine identifiers: a
 * client ID from the Windows registry and the first IPv4 address that is up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using NLog;

namespace Service.Device
{
    // Holds the kiosk's devices, one per device interface (the driver, a stand-in or the Mock of a device that is off).
    public class DeviceService : IDeviceService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly List<IDevice> devices = new List<IDevice>();

        public event EventHandler ServiceStarted;

        public void AddDevice(IDevice device)
        {
            lock (devices)
            {
                // Duplicates are not rejected: with two devices of one interface, GetDevice<T>
                // returns the one added first.
                devices.Add(device);
            }
        }

        public T GetDevice<T>()
        {
            lock (devices)
            {
                // Gives default(T), which is null for an interface, when no device implements T.
                return devices.OfType<T>().FirstOrDefault();
            }
        }

        public void StartAll()
        {
            List<IDevice> all;
            lock (devices)
            {
                // Starting works on a copy, so each device's Start runs outside the lock.
                all = devices.ToList();
            }

            foreach (var device in all)
            {
                try
                {
                    logger.Info("Starting " + device.GetType().Name);
                    device.Start();
                }
                catch (Exception ex)
                {
                    // A failing device is logged and skipped; ServiceStarted still fires after
                    // every device was tried.
                    logger.Error(ex, "Unable to start " + device.GetType().Name);
                }
            }

            ServiceStarted?.Invoke(this, EventArgs.Empty);
        }

        // The TeamViewer ID of this machine, 0 when TeamViewer is not installed.
        public long GetTeamViewerId()
        {
            if (!OperatingSystem.IsWindows())
            {
                return 0;
            }

            try
            {
                // Checks the 32-bit registry view first, then the native key; a missing key or
                // value reads as null.
                var id = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\TeamViewer", "ClientID", null)
                    ?? Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TeamViewer", "ClientID", null);
                // A failed conversion lands in the catch and gives 0.
                return id == null ? 0 : Convert.ToInt64(id);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unable to read the TeamViewer ID");
                return 0;
            }
        }

        // The first IPv4 address of a network interface that is up, other than the loopback.
        public string GetIpAddress()
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(x => x.GetIPProperties().UnicastAddresses)
                .Select(x => x.Address)
                .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
            return address?.ToString() ?? string.Empty;
        }
    }
}
