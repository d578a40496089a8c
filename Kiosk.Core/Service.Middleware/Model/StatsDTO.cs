/*
 * Carries one date with its counts of bytes sent and received.
 */
using System;

namespace Service.Middleware.Model
{
    public class StatsDTO
    {
        public DateTime Date { get; set; }
        public long BytesSent { get; set; }
        public long BytesReceived { get; set; }
    }
}
