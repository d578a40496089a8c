using System.Collections.Generic;

namespace Service.TemperatureMonitor
{
    /// <summary>
    /// One temperature sensor (1-5) and the product areas it guards. A monitor with Max 0 is not configured.
    /// </summary>
    public class TemperatureMonitor
    {
        public int Id { get; set; }
        public string Areas { get; set; } = "";
        public decimal Max { get; set; }
        /// <summary>
        /// Whole degrees added to the raw reading before it is compared with Max: raw 38.5 with
        /// Offset -2 reads 36.5.
        /// </summary>
        public int Offset { get; set; }
        /// <summary>
        /// Minutes a reading must stay above Max before the monitor locks.
        /// </summary>
        public int Shutdown { get; set; }
        public bool Locked { get; set; }

        /// <summary>
        /// Blank entries and surrounding spaces are dropped, so "A, ,B " gives A and B.
        /// </summary>
        public IEnumerable<string> AreaNames => Areas.Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
    }
}
