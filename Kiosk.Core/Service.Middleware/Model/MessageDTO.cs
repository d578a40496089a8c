/*
 * An outgoing message to post: its type as text, recipient, subject, body, an optional attached
 * sale and an optional data file id.
 */
using System;

namespace Service.Middleware.Model
{
    public class MessageDTO
    {
        public string MessageType { get; set; }
        public string Recipient { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public SaleDTO Sale { get; set; }
        public string DataFileGuid { get; set; }
        public DateTime Created { get; set; }
    }
}
