/*
 * What an unregistered kiosk sends to ask for an API key: its name as tag, its serial, address and
 * model.
 */
using System;

namespace Service.Middleware.Model
{
    public class ProvisionRequestDTO
    {
        public string tag { get; set; }
        public string SerialNumber { get; set; }
        public string IpAddress { get; set; }
        public string Model { get; set; }
    }
}
