/*
 * What the kiosk reports about itself: its name, serial, address, remote-access id, build, credit
 * handler and model, plus temperature readings in key order, with 0 for a missing reading.
 */
using System;
using System.Collections.Generic;

namespace Service.Middleware.Model
{
    public class MetadataDTO
    {
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string IpAddress { get; set; }
        public string TeamViewerId { get; set; }
        public string KioskBuild { get; set; }
        public string CreditHandler { get; set; }
        public string Model { get; set; }
        public List<decimal> Temperatures { get; set; } = new List<decimal>();
    }
}
