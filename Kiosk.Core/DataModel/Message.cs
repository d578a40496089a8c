/*
 * Plain data records for stored messages, logged kiosk events, fingerprint data tied to an account
 * id, and localized text entries. AlertService writes Warning messages with an empty recipient
 * through the repository; the classes have no behaviour of their own.
 */
using System;

namespace DataModel
{
    public enum MessageTypes
    {
        Warning,
        Ui,
        Email,
        /// <summary>
        /// EMAIL and TextMessage are aliases with the same underlying values as Email and SMS, so
        /// comparisons and stored numbers treat the two names of each pair as one value.
        /// </summary>
        EMAIL = Email,
        SMS,
        TextMessage = SMS,
        Receipt_EMail,
        Receipt_SMS,
        ScanSales
    }

    public class Message
    {
        public int Id { get; set; }
        public MessageTypes MessageType { get; set; }
        public string Recipient { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public Sale Sale { get; set; }
        public string DataFileGuid { get; set; }
        public DateTime Created { get; set; }
    }

    public class KioskEvent
    {
        public int Id { get; set; }
        public string EventType { get; set; }
        public string Description { get; set; }
        public DateTime Created { get; set; }
    }

    public class AccountFingerprint
    {
        public int Id { get; set; }
        public string AccountId { get; set; }
        public string TokenData { get; set; }
        public string TemplateData { get; set; }
        public DateTime Created { get; set; }
    }

    public class Language
    {
        public string Key { get; set; } = "";
        public string Value { get; set; } = "";
        public string Code { get; set; } = "";
    }
}
