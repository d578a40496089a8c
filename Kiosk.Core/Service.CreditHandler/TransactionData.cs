using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataModel;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler.Helpers;
using Service.Device;

namespace Service.CreditHandler
{
    // One request to the credit handler and its answer; the answer is reported by setting Status.
    public class TransactionData : INotifyPropertyChanged
    {
        /// <summary>
        /// A backing field, so that every assignment to Status raises PropertyChanged.
        /// </summary>
        private CreditHandlerTransactionStatus status;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A local identity fixed at construction, separate from TransactionId and TransactionId2.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        public string TransactionId { get; set; }
        public string TransactionId2 { get; set; }
        public TransactionType TransactionType { get; set; }
        public TransactionMethod TransactionMethod { get; set; }
        public List<CardData> CardSwipes { get; set; } = new List<CardData>();
        public string Barcode { get; set; }
        public string Token { get; set; }
        public string TokenIdentity { get; set; }
        public AccountInfo StoredValueInfo { get; set; }
        public Sale Sale { get; set; }
        public bool Offline { get; set; }
        public bool InsufficientFunds { get; set; }
        public bool IsNotRegistered { get; set; }
        public decimal ReloadAmount { get; set; }
        // A promotion code to redeem for the account (a StoredValueReload carrying it credits the code's amount instead)
        public string PromoCode { get; set; }
        public string TransactionResult { get; set; }
        public string TransactionRequest { get; set; }
        // Set by ApplyTieredPricing: the card surcharge added, or the discount given, on top of the sale items
        public decimal TieredFee { get; set; }
        public decimal TieredDiscount { get; set; }
        // The offline-sale row this transaction was loaded from (LoadFromData) or stored as
        public Transaction OfflineSale { get; set; }

        /// <summary>
        /// Internal progress flags; LoadFromData sets SaleSaved because an offline row already
        /// holds the sale.
        /// </summary>
        internal bool Submitted;
        internal bool SaleSaved;
        internal bool ReloadSaved;

        public CreditHandlerTransactionStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                // Raised on every set, even when the value is unchanged, so listeners see a
                // repeated status.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        // The stored-value card, barcode, token or account that pays; empty for a credit card.
        public string GetStoredValueCardNumber()
        {
            // A stored-value swipe wins; after it come Barcode, Token, the account's barcode and
            // its AccountId, in that order.
            var card = CardSwipes?.FirstOrDefault(c => c != null && c.CardType == CardType.StoredValue);
            if (card != null)
            {
                return CardNumbers.GetPan(card);
            }
            return new[] { Barcode, Token, StoredValueInfo?.Barcode, StoredValueInfo?.AccountId }.FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? string.Empty;
        }

        public bool IsStoredValue()
        {
            // Any non-empty identifier counts, so a credit card payer must carry no barcode, token
            // or account info.
            return !string.IsNullOrEmpty(GetStoredValueCardNumber());
        }

        public decimal GetGrandTotal()
        {
            if (Sale == null)
            {
                // Without a sale, the amount is the reload.
                return ReloadAmount;
            }
            // A GrandTotal of 0 counts as unset, so the total is computed from the items plus the
            // tiered amounts.
            return Sale.GrandTotal != 0 ? Sale.GrandTotal : this.GetSaleTotal().Total;
        }

        // Card payers pay the tiered fee, stored-value and cash payers get the tiered discount; sets Sale.GrandTotal to the amount to charge.
        public void ApplyTieredPricing(IConfigurationService configurationService)
        {
            if (Sale == null)
            {
                return;
            }

            // Cleared first because GetSaleTotal adds TieredFee and TieredDiscount. Otherwise a
            // second call would tier an already tiered total.
            TieredFee = 0;
            TieredDiscount = 0;
            decimal amount = this.GetSaleTotal().Total;
            // The tier is worked out for every payment type, then used only where it applies.
            decimal tier = TieredPricing.GetTieredDiscount(amount, configurationService);
            var type = configurationService.GetValue(SettingNames.CREDITHANDLER_TIEREDPRICINGTYPE, tieredPricingTypes.None);
            // With a 3% fee, a 100.00 card sale charges 103.00 and a cash sale 100.00. With a 3%
            // discount, the card pays 100.00 and cash 97.00.
            if (type == tieredPricingTypes.Fee && Sale.PaymentTypeId == PaymentTypes.CreditCard)
            {
                TieredFee = tier;
            }
            else if (type == tieredPricingTypes.Discount && Sale.PaymentTypeId != PaymentTypes.CreditCard)
            {
                TieredDiscount = tier;
            }
            Sale.GrandTotal = amount + TieredFee - TieredDiscount;
        }

        // Takes over the account identity of another transaction (a new list of swipes, so either can change its own).
        public void CopyStoredValue(TransactionData source)
        {
            // StoredValueInfo and each CardData are shared with the source, not copied.
            StoredValueInfo = source.StoredValueInfo;
            Barcode = source.Barcode;
            CardSwipes = new List<CardData>(source.CardSwipes ?? new List<CardData>());
            Token = source.Token;
            TokenIdentity = source.TokenIdentity;
            TransactionMethod = source.TransactionMethod;
        }
    }
}
