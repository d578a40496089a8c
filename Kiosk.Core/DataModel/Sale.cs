/*
 * Records kept for payments: a sale with its line items, a stored-value reload, an accepted bill
 * and an offline card sale waiting to be charged, plus enums for the payment type, transaction
 * type and transaction method. CreditHandlerService fills in and stores Sale, Reload and
 * Transaction records. In TransactionMethod each alias shares its value with its pair, so Card and
 * CREDIT_MSR compare equal.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DataModel
{
    public enum PaymentTypes
    {
        Cash,
        CreditCard,
        StoredValueCard
    }

    /// <summary>
    /// XmlSerializer writes this class under a root element named Sale.
    /// </summary>
    [XmlRoot("Sale")]
    public class Sale
    {
        public int Id { get; set; }
        public string TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public PaymentTypes PaymentTypeId { get; set; }
        /// <summary>
        /// CreditHandlerService.SaveSale overwrites this with the transaction's grand total just
        /// before the sale is stored.
        /// </summary>
        public decimal GrandTotal { get; set; }
        public List<SaleItem> SaleItems { get; set; } = new List<SaleItem>();
    }

    public class SaleItem
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal Tax { get; set; }
        public decimal Deposit { get; set; }
        public decimal Discount { get; set; }
        public decimal Fee { get; set; }
    }

    public class Reload
    {
        public int Id { get; set; }
        public string TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public decimal Amount { get; set; }
        public TransactionMethod TransactionMethod { get; set; }
        public string AccountId { get; set; }
    }

    public class Bill
    {
        public int Id { get; set; }
        public string TransactionId { get; set; }
        public decimal Denomination { get; set; }
        public DateTime AcceptedDate { get; set; }
    }

    // An offline card sale waiting to be processed again.
    public class Transaction
    {
        public int Id { get; set; }
        public string TransactionId2 { get; set; }
        public DateTime TransactionDate { get; set; }
        public string CardSwipeData { get; set; }
        public string SaleData { get; set; }
        /// <summary>
        /// Goes up by one each time CreditHandlerService stores this offline sale or records a
        /// retry of it that was not approved.
        /// </summary>
        public int NumberOfAttempts { get; set; }
        public string TransactionResult { get; set; }
    }

    public enum TransactionType
    {
        None,
        Charge,
        Release,
        Register,
        StoredValue,
        StoredValueReload
    }

    public enum TransactionMethod
    {
        CREDIT_MSR,
        Card = CREDIT_MSR,
        BARCODE,
        Barcode = BARCODE,
        FINGERPRINT,
        Fingerprint = FINGERPRINT,
        CASH_DEVICE,
        Cash = CASH_DEVICE
    }
}
