/*
 * Event data of DeviceAlert: a subject and a message to report.
 */
using System;

namespace Service.Device
{
    public class DeviceAlertArgs : EventArgs
    {
        public string Subject { get; set; }
        public string Message { get; set; }
    }
}
