/*
 * Holds one weather reading: temperature, condition text, icon, location and the time it was
 * updated.
 */
using System;

namespace Service.Middleware.Model
{
    public class WeatherDTO
    {
        public decimal Temperature { get; set; }
        public string Condition { get; set; }
        public string Icon { get; set; }
        public string Location { get; set; }
        public DateTime Updated { get; set; }
    }
}
