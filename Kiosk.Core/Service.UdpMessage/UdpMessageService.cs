/*
 * Serializes each sale to UTF-8 JSON and sends it as its own datagram through one UdpClient per
 * call. Result records whether the call succeeded, for the caller to read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.UdpMessage
{
    /// <summary>
    /// Announces completed and cancelled sales on the local network: one JSON datagram per sale,
    /// to the address and port of the UDP message settings.
    /// </summary>
    public class UdpMessageService : IUdpMessageService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IConfigurationService configurationService;

        public event EventHandler ServiceStarted;

        public bool Result { get; private set; }

        public UdpMessageService(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
        }

        public void Start()
        {
            logger.Info("UdpMessageService Start");
            ServiceStarted?.Invoke(this, EventArgs.Empty);
        }

        public void SendMessage(List<SaleData> sales)
        {
            try
            {
                string address = configurationService.GetValue(SettingNames.UDPMESSAGE_SUBNETADDRESS);
                // A missing or non-numeric port makes int.Parse throw, which the catch turns into
                // Result false with nothing sent.
                int port = int.Parse(configurationService.GetValue(SettingNames.UDPMESSAGE_PORT));

                // Broadcast is enabled so that a subnet broadcast address can be the destination.
                using (UdpClient client = new UdpClient { EnableBroadcast = true })
                {
                    foreach (SaleData sale in sales)
                    {
                        byte[] datagram = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(sale));
                        client.Send(datagram, datagram.Length, address, port);
                    }
                }
                // Result is true only when every datagram went out, or when the list was empty; a
                // failure midway leaves the earlier sales sent but Result false.
                Result = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "UdpMessageService SendMessage - the sale message could not be sent");
                Result = false;
            }
        }
    }
}
