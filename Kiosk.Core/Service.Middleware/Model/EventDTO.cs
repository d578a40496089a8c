/*
 * One kiosk event to post, with its creation time as Timestamp.
 */
using System;

namespace Service.Middleware.Model
{
    public class EventDTO
    {
        public string EventType { get; set; }
        public string Description { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
