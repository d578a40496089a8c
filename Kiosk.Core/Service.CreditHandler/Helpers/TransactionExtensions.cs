/*
 * Round-trips an offline card sale through a DataModel.Transaction row: ToOfflineSale writes the
 * swipes and the sale as XML, and LoadFromData rebuilds a TransactionData from them. Both
 * directions go through XmlSerializer in ToXml and FromXml, so CardData and Sale must stay
 * serialisable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using DataModel;
using Service.Device;

namespace Service.CreditHandler
{
    // An offline card sale is kept as a DataModel.Transaction: the swipes and the sale as XML.
    public static class TransactionExtensions
    {
        public static TransactionData LoadFromData(this Transaction transaction)
        {
            // Type and method are fixed, not read from the row, so a reloaded sale is always an
            // offline swiped charge.
            return new TransactionData
            {
                TransactionType = TransactionType.Charge,
                TransactionMethod = TransactionMethod.CREDIT_MSR,
                TransactionId2 = transaction.TransactionId2,
                CardSwipes = FromXml<List<CardData>>(transaction.CardSwipeData) ?? new List<CardData>(),
                Sale = FromXml<Sale>(transaction.SaleData),
                Offline = true,
                OfflineSale = transaction,
                // its sale was saved when it went offline
                SaleSaved = true
            };
        }

        internal static Transaction ToOfflineSale(this TransactionData transaction)
        {
            // With no sale, the date falls back to the current local time.
            return new Transaction
            {
                TransactionId2 = transaction.TransactionId2,
                TransactionDate = transaction.Sale?.TransactionDate ?? DateTime.Now,
                CardSwipeData = ToXml(transaction.CardSwipes),
                SaleData = ToXml(transaction.Sale),
                TransactionResult = transaction.TransactionResult
            };
        }

        private static string ToXml<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        private static T FromXml<T>(string xml) where T : class
        {
            // Null or empty text gives null, so a missing sale or swipe list reads as absent;
            // malformed XML throws.
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
