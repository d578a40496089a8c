using System;
using System.Collections.Generic;

namespace Service.CreditHandler
{
    // A stored-value account as the processor reports it.
    public class AccountInfo
    {
        public string AccountId { get; set; }
        public string AccountHolderId { get; set; }
        public string Barcode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string PinNumber { get; set; }
        public string SearchEntry { get; set; }
        public bool isEmailChecked { get; set; }
        public bool isSMSChecked { get; set; }
        public decimal Balance { get; set; }
        public StoredValueTransactionType StoredValueTransactionType { get; set; }
        /// <summary>
        /// Set on construction, so Attributes is never null on a new AccountInfo.
        /// </summary>
        public AccountAttributes Attributes { get; set; } = new AccountAttributes();
    }

    // Extra values of an answer (e.g. "Redeemed_Credit"); a missing key reads as null.
    public class AccountAttributes : Dictionary<string, string>
    {
        /// <summary>
        /// This hides the base indexer. It returns null only when the static type is
        /// AccountAttributes. Through a Dictionary or IDictionary reference, a missing key still
        /// throws KeyNotFoundException.
        /// </summary>
        public new string this[string key]
        {
            get { return TryGetValue(key, out string value) ? value : null; }
            // Adds the key, or replaces its value.
            set { base[key] = value; }
        }
    }

    // The last balance known for a stored-value card or account, used while the processor cannot be reached.
    public class Balance
    {
        public string CardNumber { get; set; }
        public string AccountId { get; set; }
        public string FirstName { get; set; }
        public decimal Amount { get; set; }
        public DateTime Updated { get; set; }

        /// <summary>
        /// Only these four fields carry over. The card number becomes Barcode, and PIN, contact
        /// details and attributes stay empty.
        /// </summary>
        public AccountInfo ToAccountInfo()
        {
            return new AccountInfo
            {
                AccountId = AccountId,
                Barcode = CardNumber,
                FirstName = FirstName,
                Balance = Amount
            };
        }
    }
}
