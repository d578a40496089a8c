/*
 * Event data for an activity alert, holding a subject and a message.
 */
using System;

namespace Service.Session
{
    public class SessionAlertEventArgs : EventArgs
    {
        public string Subject { get; set; }
        public string Message { get; set; }
    }
}
