/*
 * Simulates a payment and stored-value processor inside the kiosk. Accounts are read once from a
 * JSON setting and held in a list. They are changed in memory, and the whole list is written back
 * after each change. Charges, releases, reloads, balance lookups and promotion redemptions go
 * through the Process override. Registration, details, edits, login and PIN recovery go through
 * the public StoredValue methods, which Request runs through the credit handler service and then
 * settles. Both paths check the offline setting first and then take accountsLock, so changes to
 * the shared list never interleave, and approved charges are kept in memory by reference for later
 * refunds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using DataModel;
using Newtonsoft.Json;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.CreditHandler.Helpers;
using Service.Device;

namespace Service.CreditHandler
{
    // The kiosk's own demo processor, in process: stored-value accounts (kept in CREDITHANDLER_DEMO_ACCOUNTS), their PINs,
    // balances and identities (card numbers, barcodes, tokens), promotion codes (CREDITHANDLER_PROMOTIONCODES) and card charges
    // approved or declined by the card data. CREDITHANDLER_DEMO_OFFLINE makes it unreachable, to show the offline mode.
    public class Demo : CreditHandlerClient
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards accounts, charges and the account objects in the list. Process, Request and
        /// IsAccountIdentity each take it before calling any private helper that reads or changes
        /// them.
        /// </summary>
        private readonly object accountsLock = new object();
        /// <summary>
        /// Filled once in the constructor and never reread from the setting, so this list is the
        /// live state. Save serialises all of it back.
        /// </summary>
        private readonly List<DemoAccount> accounts;
        // Approved charges by authorisation reference, for a release: the account debited (null for a card) and the amount
        private readonly Dictionary<string, KeyValuePair<string, decimal>> charges = new Dictionary<string, KeyValuePair<string, decimal>>();
        /// <summary>
        /// Counter for NewId. It is incremented with Interlocked and only its last four digits are
        /// used, so the suffix wraps from 9999 back to 0000.
        /// </summary>
        private int sequence;

        // The next account search links the transaction's new barcode to the account found
        public bool isAddingNewCard { get; set; }

        // After an account request: "403" wrong PIN, "404" not found, or a text to show
        public string ResultMessage { get; private set; }

        public Demo(IDeviceService deviceService, CreditHandlerService creditHandlerService, IConfigurationService configurationService)
            : base(deviceService, creditHandlerService, configurationService)
        {
            string json = configurationService.GetValue(SettingNames.CREDITHANDLER_DEMO_ACCOUNTS);
            // A blank or empty setting starts with no accounts instead of being deserialised.
            accounts = string.IsNullOrWhiteSpace(json) ? new List<DemoAccount>() : JsonConvert.DeserializeObject<List<DemoAccount>>(json);
            logger.Info($"Demo processor - {accounts.Count} accounts");
        }

        public override bool HasAccountManagement()
        {
            return true;
        }

        /// <summary>
        /// True when the trimmed identity equals an account id or one of an account's identities.
        /// It takes the lock itself because it is called outside Process and Request.
        /// </summary>
        internal override bool IsAccountIdentity(string identity)
        {
            lock (accountsLock)
            {
                return FindAccount(identity) != null;
            }
        }

        /// <summary>
        /// The five public account operations each pass their handler to Request and compute
        /// nothing themselves. Results come back through the transaction, its settlement and
        /// ResultMessage.
        /// </summary>
        public void StoredValueVECardCreateAccount(TransactionData transaction)
        {
            Request(transaction, CreateAccount);
        }

        public void StoredValueVECardAccountInfoDetails(TransactionData transaction)
        {
            Request(transaction, AccountInfoDetails);
        }

        public void StoredValueVECardUpdateInfo(TransactionData transaction)
        {
            Request(transaction, UpdateInfo);
        }

        public void StoredValueSearchAccount(TransactionData transaction)
        {
            Request(transaction, SearchAccount);
        }

        public void StoredValuePinRecover(TransactionData transaction)
        {
            Request(transaction, PinRecover);
        }

        /// <summary>
        /// The order matters. Offline wins over everything, and a promotion code wins over the
        /// transaction type. Any type other than Charge, Release or StoredValueReload is handled as
        /// a balance lookup.
        /// </summary>
        protected override CreditHandlerTransactionStatus Process(TransactionData transaction)
        {
            if (IsOffline(transaction))
            {
                return CreditHandlerTransactionStatus.Offline;
            }

            lock (accountsLock)
            {
                if (!string.IsNullOrEmpty(transaction.PromoCode))
                {
                    return RedeemPromoCode(transaction);
                }
                switch (transaction.TransactionType)
                {
                    case TransactionType.Charge:
                        // A stored-value charge debits a demo account. Any other charge is judged
                        // only from the card data.
                        return transaction.IsStoredValue() ? Debit(transaction) : ChargeCard(transaction);
                    case TransactionType.Release:
                        return Release(transaction);
                    case TransactionType.StoredValueReload:
                        return Reload(transaction);
                    default:
                        return Lookup(transaction);
                }
            }
        }

        /// <summary>
        /// Runs one account operation through RunAsync and settles the transaction with its status.
        /// ResultMessage is cleared before each online request, so a 403 or 404 from an earlier
        /// call does not carry over.
        /// </summary>
        private void Request(TransactionData transaction, Func<TransactionData, CreditHandlerTransactionStatus> request)
        {
            creditHandlerService.RunAsync(transaction, () =>
            {
                CreditHandlerTransactionStatus status;
                if (IsOffline(transaction))
                {
                    // IsOffline has just set TransactionResult, so ResultMessage receives the
                    // offline text.
                    ResultMessage = transaction.TransactionResult;
                    status = CreditHandlerTransactionStatus.Offline;
                }
                else
                {
                    lock (accountsLock)
                    {
                        ResultMessage = string.Empty;
                        status = request(transaction);
                    }
                }
                return creditHandlerService.Settle(transaction, status);
            });
        }

        /// <summary>
        /// The setting is read at every call rather than cached here. When offline, the method also
        /// writes the result text.
        /// </summary>
        private bool IsOffline(TransactionData transaction)
        {
            if (configurationService.GetValue(SettingNames.CREDITHANDLER_DEMO_OFFLINE, false))
            {
                transaction.TransactionResult = "Demo processor offline";
                return true;
            }
            return false;
        }

        private CreditHandlerTransactionStatus ChargeCard(TransactionData transaction)
        {
            // Only the first swipe is judged.
            CardData card = transaction.CardSwipes.FirstOrDefault();
            decimal total = transaction.GetGrandTotal();
            // A charge of 0.00 needs no card.
            string reason = card == null ? (total == decimal.Zero ? null : "No card data") : CardNumbers.GetDeclineReason(card, DateTime.Now);
            if (reason != null)
            {
                transaction.TransactionResult = "DECLINED " + reason;
                return CreditHandlerTransactionStatus.Canceled;
            }

            // A card charge is recorded with a null account, so releasing it refunds no balance.
            Approve(transaction, null, total);
            transaction.TransactionResult = card == null ? "APPROVED no charge" : "APPROVED card " + CardNumbers.Last4(CardNumbers.GetPan(card));
            return CreditHandlerTransactionStatus.Approved;
        }

        private CreditHandlerTransactionStatus Debit(TransactionData transaction)
        {
            DemoAccount account = FindAccount(transaction);
            if (account == null)
            {
                // NotRegistered fills StoredValueInfo and a result text. The result text is then
                // replaced by the decline text, and IsNotRegistered is set on top.
                NotRegistered(transaction);
                transaction.IsNotRegistered = true;
                transaction.TransactionResult = "DECLINED account not registered";
                return CreditHandlerTransactionStatus.Canceled;
            }

            decimal total = transaction.GetGrandTotal();
            // Example: a balance of 4.00 against a total of 5.00 is declined, and the unchanged
            // balance goes back in StoredValueInfo. A balance exactly equal to the total is
            // approved and leaves 0.00.
            if (account.Balance < total)
            {
                transaction.InsufficientFunds = true;
                transaction.StoredValueInfo = ToAccountInfo(account, StoredValueTransactionType.None);
                transaction.TransactionResult = "DECLINED insufficient funds";
                return CreditHandlerTransactionStatus.Canceled;
            }

            // The balance change, Save and Approve all run under the caller's lock, so a
            // concurrent debit cannot act on the old balance.
            account.Balance -= total;
            Save();
            Approve(transaction, account.AccountId, total);
            transaction.StoredValueInfo = ToAccountInfo(account, StoredValueTransactionType.None);
            transaction.TransactionResult = "APPROVED account " + account.AccountId;
            return CreditHandlerTransactionStatus.Approved;
        }

        /// <summary>
        /// Gives each approval two fresh ids and records the account and amount under the second
        /// one (TransactionId2). The record is kept only in memory, so it does not survive a
        /// restart.
        /// </summary>
        private void Approve(TransactionData transaction, string accountId, decimal amount)
        {
            transaction.TransactionId = NewId("DEMO");
            transaction.TransactionId2 = NewId("AUTH");
            charges[transaction.TransactionId2] = new KeyValuePair<string, decimal>(accountId, amount);
        }

        // Voids an approved charge: TransactionId is its authorisation reference; a stored-value debit goes back to the account.
        private CreditHandlerTransactionStatus Release(TransactionData transaction)
        {
            // A missing or unknown reference, including one already released, is refused with
            // nothing changed.
            if (string.IsNullOrEmpty(transaction.TransactionId) || !charges.TryGetValue(transaction.TransactionId, out var charge))
            {
                transaction.TransactionResult = "Nothing to release";
                return CreditHandlerTransactionStatus.Canceled;
            }
            // The record is removed before the refund, so the same reference can be refunded only
            // once.
            charges.Remove(transaction.TransactionId);
            // A null key (from a card charge) finds no account, because FindAccount returns null
            // for blank input. In that case only the record is dropped.
            DemoAccount account = FindAccount(charge.Key);
            if (account != null)
            {
                account.Balance += charge.Value;
                Save();
            }
            transaction.TransactionResult = "RELEASED";
            return CreditHandlerTransactionStatus.Approved;
        }

        /// <summary>
        /// Returns Failed rather than Canceled when the account is not found. NotRegistered still
        /// offers registration when a stored-value swipe or a barcode is present.
        /// </summary>
        private CreditHandlerTransactionStatus Lookup(TransactionData transaction)
        {
            DemoAccount account = FindAccount(transaction);
            if (account == null)
            {
                NotRegistered(transaction);
                return CreditHandlerTransactionStatus.Failed;
            }
            transaction.StoredValueInfo = ToAccountInfo(account, StoredValueTransactionType.None);
            return CreditHandlerTransactionStatus.Success;
        }

        private CreditHandlerTransactionStatus Reload(TransactionData transaction)
        {
            DemoAccount account = FindAccount(transaction);
            // An amount of zero or less fails, as does an unknown account, before any payment
            // check.
            if (account == null || transaction.ReloadAmount <= 0)
            {
                transaction.TransactionResult = account == null ? "Account not found" : "No amount";
                return CreditHandlerTransactionStatus.Failed;
            }
            // Only a card-paid reload is checked against the card. Other methods add the amount
            // with no payment check here.
            if (transaction.TransactionMethod == TransactionMethod.Card)
            {
                // Stored-value swipes are skipped, because the card being reloaded can itself be
                // among the swipes.
                CardData card = transaction.CardSwipes.FirstOrDefault(c => c.CardType != CardType.StoredValue);
                string reason = card == null ? "No card data" : CardNumbers.GetDeclineReason(card, DateTime.Now);
                if (reason != null)
                {
                    transaction.TransactionResult = "DECLINED " + reason;
                    return CreditHandlerTransactionStatus.Failed;
                }
            }

            // Example: a balance of 2.50 with a ReloadAmount of 10 becomes 12.50, with the result
            // "RELOADED 10.00". Nothing is added to charges, so a reload cannot be released.
            account.Balance += transaction.ReloadAmount;
            Save();
            transaction.TransactionId = NewId("DEMO");
            transaction.StoredValueInfo = ToAccountInfo(account, StoredValueTransactionType.None);
            transaction.TransactionResult = $"RELOADED {transaction.ReloadAmount:0.00}";
            return CreditHandlerTransactionStatus.Success;
        }

        // Codes and amounts come from CREDITHANDLER_PROMOTIONCODES ("CODE=5.00,OTHER=10"); each account can redeem a code once.
        private CreditHandlerTransactionStatus RedeemPromoCode(TransactionData transaction)
        {
            DemoAccount account = FindAccount(transaction);
            // Normalised the same way as the GetPromotionCodes keys and the RedeemedPromoCodes
            // entries, so " code5 " matches CODE5.
            string code = transaction.PromoCode.Trim().ToUpperInvariant();
            if (account == null)
            {
                transaction.TransactionResult = "Account not found";
                return CreditHandlerTransactionStatus.Failed;
            }
            // The setting is parsed at each redemption, so a change to it applies to the next code
            // entered.
            if (!GetPromotionCodes().TryGetValue(code, out decimal amount))
            {
                transaction.TransactionResult = "Unknown promotion code";
                return CreditHandlerTransactionStatus.Failed;
            }
            if (account.RedeemedPromoCodes.Contains(code))
            {
                transaction.TransactionResult = "Promotion code already redeemed";
                return CreditHandlerTransactionStatus.Failed;
            }

            // The credit and the redeemed mark are both made before Save, so a second attempt
            // fails at the Contains check above.
            account.Balance += amount;
            account.RedeemedPromoCodes.Add(code);
            Save();
            transaction.TransactionId = NewId("DEMO");
            transaction.StoredValueInfo = ToAccountInfo(account, StoredValueTransactionType.None);
            // Carries the credited amount in invariant format, for example "5.00", beside the new
            // balance.
            transaction.StoredValueInfo.Attributes["Redeemed_Credit"] = amount.ToString("0.00", CultureInfo.InvariantCulture);
            transaction.TransactionResult = $"REDEEMED {code} {amount:0.00}";
            return CreditHandlerTransactionStatus.Success;
        }

        /// <summary>
        /// Skips any entry that lacks exactly one "=", whose amount does not parse in invariant
        /// format, or whose amount is zero or less. A later duplicate code replaces an earlier one.
        /// Example: "a=5, B=x, C=0" gives only A=5. A missing setting yields an empty dictionary.
        /// </summary>
        private Dictionary<string, decimal> GetPromotionCodes()
        {
            var codes = new Dictionary<string, decimal>();
            foreach (string entry in (configurationService.GetValue(SettingNames.CREDITHANDLER_PROMOTIONCODES) ?? "").Split(','))
            {
                string[] parts = entry.Split('=');
                if (parts.Length == 2 && decimal.TryParse(parts[1].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount) && amount > 0)
                {
                    codes[parts[0].Trim().ToUpperInvariant()] = amount;
                }
            }
            return codes;
        }

        // A new account for the scanned barcode (tx.Barcode). E-mail or phone of an existing account: ExistingAccount, without its
        // PIN, which the search that links the card checks.
        private CreditHandlerTransactionStatus CreateAccount(TransactionData transaction)
        {
            AccountInfo info = transaction.StoredValueInfo;
            // Phone numbers are stored as digits only, so "12 34-56 78 90" becomes 1234567890,
            // which meets the ten-digit minimum.
            string phone = Digits(info.PhoneNumber);
            if (string.IsNullOrWhiteSpace(info.FirstName) || string.IsNullOrWhiteSpace(info.LastName) || string.IsNullOrWhiteSpace(info.Email)
                || phone.Length < 10 || !ValidPin(info.PinNumber))
            {
                ResultMessage = "Incomplete registration";
                return CreditHandlerTransactionStatus.Failed;
            }
            // Without a barcode, the account is created with no identities. It can then be found
            // by account id, or by e-mail or phone through a search.
            if (!string.IsNullOrEmpty(transaction.Barcode) && FindAccount(transaction.Barcode) != null)
            {
                ResultMessage = "This card is already registered";
                return CreditHandlerTransactionStatus.Failed;
            }

            // E-mail matching ignores case and surrounding spaces, and phones are compared as
            // digit strings. Either match stops the creation.
            DemoAccount existing = accounts.FirstOrDefault(a => SameEmail(a.Email, info.Email) || a.PhoneNumber == phone);
            if (existing != null)
            {
                ResultMessage = "An account with this e-mail or phone number exists. Enter its PIN to add this card to it.";
                transaction.StoredValueInfo = ToAccountInfo(existing, StoredValueTransactionType.ExistingAccount);
                return CreditHandlerTransactionStatus.Failed;
            }

            // Ids follow the list size. Example: with 3 accounts, the new id is DA100004.
            var account = new DemoAccount
            {
                AccountId = "DA" + (100001 + accounts.Count).ToString(CultureInfo.InvariantCulture),
                FirstName = info.FirstName.Trim(),
                LastName = info.LastName.Trim(),
                Email = info.Email.Trim(),
                PhoneNumber = phone,
                PinNumber = info.PinNumber,
                isEmailChecked = info.isEmailChecked,
                isSMSChecked = info.isSMSChecked
            };
            if (!string.IsNullOrEmpty(transaction.Barcode))
            {
                // Trimmed to match the trimmed lookups in FindAccount.
                account.Identities.Add(transaction.Barcode.Trim());
            }
            accounts.Add(account);
            Save();
            transaction.TransactionId = NewId("DEMO");
            transaction.StoredValueInfo = ToAccountInfo(account, StoredValueTransactionType.Registration);
            return CreditHandlerTransactionStatus.Success;
        }

        // Checks the PIN of the account of tx.Barcode and returns its details.
        private CreditHandlerTransactionStatus AccountInfoDetails(TransactionData transaction)
        {
            DemoAccount account = FindAccount(transaction);
            // A missing StoredValueInfo is compared as a null PIN. "404" means no account was
            // found; "403" means the PIN did not match.
            if (account == null || account.PinNumber != transaction.StoredValueInfo?.PinNumber)
            {
                ResultMessage = account == null ? "404" : "403";
                return CreditHandlerTransactionStatus.Failed;
            }
            transaction.StoredValueInfo = ToAccountInfo(account, StoredValueTransactionType.None);
            return CreditHandlerTransactionStatus.Success;
        }

        // Names, contact, opt-ins and (when given) a new PIN of the account of tx.Barcode.
        private CreditHandlerTransactionStatus UpdateInfo(TransactionData transaction)
        {
            DemoAccount account = FindAccount(transaction);
            AccountInfo info = transaction.StoredValueInfo;
            string phone = Digits(info.PhoneNumber);
            if (account == null)
            {
                ResultMessage = "404";
                return CreditHandlerTransactionStatus.Failed;
            }
            // A blank PIN keeps the current one, while a new PIN must pass ValidPin. The e-mail
            // and phone may not belong to another account, but they may remain this account's own.
            if ((!string.IsNullOrEmpty(info.PinNumber) && !ValidPin(info.PinNumber)) || string.IsNullOrWhiteSpace(info.Email) || phone.Length < 10
                || accounts.Any(a => a != account && (SameEmail(a.Email, info.Email) || a.PhoneNumber == phone)))
            {
                ResultMessage = "The information cannot be saved";
                return CreditHandlerTransactionStatus.Failed;
            }

            // Unlike CreateAccount, names are optional here. A null name is stored as null.
            account.FirstName = info.FirstName?.Trim();
            account.LastName = info.LastName?.Trim();
            account.Email = info.Email.Trim();
            account.PhoneNumber = phone;
            account.isEmailChecked = info.isEmailChecked;
            account.isSMSChecked = info.isSMSChecked;
            if (!string.IsNullOrEmpty(info.PinNumber))
            {
                account.PinNumber = info.PinNumber;
            }
            Save();
            transaction.StoredValueInfo = ToAccountInfo(account, StoredValueTransactionType.UpdateInformation);
            return CreditHandlerTransactionStatus.Success;
        }

        // Login by e-mail or phone (SearchEntry) and PIN; or, after isAddingNewCard, links StoredValueInfo.Barcode to the account.
        private CreditHandlerTransactionStatus SearchAccount(TransactionData transaction)
        {
            AccountInfo info = transaction.StoredValueInfo;
            // The flag is read and cleared before any check, so it applies to exactly one search,
            // even one that fails.
            bool addingCard = isAddingNewCard;
            isAddingNewCard = false;

            // When a card is being added, the account is found by the transaction's identities
            // instead of the search entry.
            DemoAccount account = addingCard ? FindAccount(transaction) : FindBySearchEntry(info.SearchEntry);
            if (account == null)
            {
                ResultMessage = "404";
                return CreditHandlerTransactionStatus.Failed;
            }
            // Both paths require the PIN, compared as an exact string.
            if (account.PinNumber != info.PinNumber)
            {
                ResultMessage = "403";
                return CreditHandlerTransactionStatus.Failed;
            }
            // A barcode already linked to this account is left as it is. One that is linked to
            // another account is refused.
            if (addingCard && !string.IsNullOrEmpty(info.Barcode) && !account.Identities.Contains(info.Barcode))
            {
                if (FindAccount(info.Barcode) != null)
                {
                    ResultMessage = "This card is already registered";
                    return CreditHandlerTransactionStatus.Failed;
                }
                account.Identities.Add(info.Barcode.Trim());
                Save();
            }

            // The returned details keep the caller's StoredValueTransactionType and SearchEntry.
            AccountInfo found = ToAccountInfo(account, info.StoredValueTransactionType);
            found.SearchEntry = info.SearchEntry;
            transaction.StoredValueInfo = found;
            return CreditHandlerTransactionStatus.Success;
        }

        // Sets a new temporary PIN and sends it to the account's e-mail (or phone).
        private CreditHandlerTransactionStatus PinRecover(TransactionData transaction)
        {
            DemoAccount account = FindBySearchEntry(transaction.StoredValueInfo?.SearchEntry);
            if (account == null)
            {
                ResultMessage = "404";
                return CreditHandlerTransactionStatus.Failed;
            }

            // Always six digits, padded with leading zeros, so 42 becomes "000042", which passes
            // ValidPin.
            account.PinNumber = new Random().Next(0, 1000000).ToString("000000", CultureInfo.InvariantCulture);
            Save();
            string body = $"Your {creditHandlerService.GetStoredValueName()} PIN was reset. Your new PIN is {account.PinNumber}; you can change it under Edit info.";
            // E-mail takes priority. The phone number is used only when the account has no e-mail.
            if (!string.IsNullOrEmpty(account.Email))
            {
                creditHandlerService.Repository.AddMessage(MessageTypes.Email, account.Email, "PIN recovery", body);
            }
            else
            {
                creditHandlerService.Repository.AddMessage(MessageTypes.SMS, account.PhoneNumber, "PIN recovery", body);
            }
            return CreditHandlerTransactionStatus.Success;
        }

        // Unknown card or barcode: the answer asks for a registration of it.
        private void NotRegistered(TransactionData transaction)
        {
            // The first identity follows GetIdentities order. A token alone does not make
            // canRegister true, so the type stays None.
            string identity = GetIdentities(transaction).FirstOrDefault();
            bool canRegister = transaction.CardSwipes.Any(c => c.CardType == CardType.StoredValue) || !string.IsNullOrEmpty(transaction.Barcode);
            if (canRegister && string.IsNullOrEmpty(transaction.Barcode))
            {
                // Only a stored-value swipe reaches this line, so its card number becomes
                // tx.Barcode, which is where CreateAccount looks for the card to link.
                transaction.Barcode = identity;
            }
            transaction.StoredValueInfo = new AccountInfo
            {
                Barcode = identity,
                StoredValueTransactionType = canRegister ? StoredValueTransactionType.NewAccount : StoredValueTransactionType.None
            };
            transaction.TransactionResult = "Account not registered";
        }

        private DemoAccount FindAccount(TransactionData transaction)
        {
            // Tries each identity in order and returns the first account hit. A swiped
            // stored-value card therefore wins over a barcode that names a different account.
            return GetIdentities(transaction).Select(FindAccount).FirstOrDefault(a => a != null);
        }

        private DemoAccount FindAccount(string identity)
        {
            if (string.IsNullOrWhiteSpace(identity))
            {
                return null;
            }
            identity = identity.Trim();
            // Exact, case-sensitive match on the account id or a listed identity. The first
            // account in list order wins.
            return accounts.FirstOrDefault(a => a.AccountId == identity || a.Identities.Contains(identity));
        }

        private static IEnumerable<string> GetIdentities(TransactionData transaction)
        {
            // Order: stored-value card numbers, then Barcode, Token, StoredValueInfo.Barcode and
            // StoredValueInfo.AccountId, with blanks dropped.
            var identities = transaction.CardSwipes.Where(c => c.CardType == CardType.StoredValue).Select(CardNumbers.GetPan).ToList();
            identities.AddRange(new[] { transaction.Barcode, transaction.Token, transaction.StoredValueInfo?.Barcode, transaction.StoredValueInfo?.AccountId });
            return identities.Where(i => !string.IsNullOrWhiteSpace(i));
        }

        private DemoAccount FindBySearchEntry(string searchEntry)
        {
            if (string.IsNullOrWhiteSpace(searchEntry))
            {
                return null;
            }
            // A search entry containing "@" is treated as an e-mail and matched without regard to
            // case. Any other entry is reduced to its digits, and an entry with no digits finds
            // nothing.
            if (searchEntry.Contains("@"))
            {
                return accounts.FirstOrDefault(a => SameEmail(a.Email, searchEntry));
            }
            string phone = Digits(searchEntry);
            return phone.Length == 0 ? null : accounts.FirstOrDefault(a => a.PhoneNumber == phone);
        }

        /// <summary>
        /// Barcode falls back to the account id when no identity is linked, and AccountHolderId
        /// carries the e-mail.
        /// </summary>
        private static AccountInfo ToAccountInfo(DemoAccount account, StoredValueTransactionType type)
        {
            return new AccountInfo
            {
                AccountId = account.AccountId,
                AccountHolderId = account.Email,
                Barcode = account.Identities.FirstOrDefault() ?? account.AccountId,
                FirstName = account.FirstName,
                LastName = account.LastName,
                Email = account.Email,
                PhoneNumber = account.PhoneNumber,
                isEmailChecked = account.isEmailChecked,
                isSMSChecked = account.isSMSChecked,
                Balance = account.Balance,
                StoredValueTransactionType = type
            };
        }

        private static bool SameEmail(string a, string b)
        {
            // A blank stored e-mail never matches, so two accounts without e-mail are not treated
            // as the same one.
            return !string.IsNullOrWhiteSpace(a) && string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static string Digits(string text)
        {
            // Null input gives an empty string, whose length fails the ten-digit checks.
            return new string((text ?? "").Where(char.IsDigit).ToArray());
        }

        private static bool ValidPin(string pin)
        {
            // At least six characters, all digits, with no upper limit. "12345" and "12345a" fail;
            // "1234567" passes.
            return !string.IsNullOrEmpty(pin) && pin.Length >= 6 && pin.All(char.IsDigit);
        }

        private string NewId(string prefix)
        {
            // Prefix, then the local time to the second as yyMMddHHmmss, then four counter digits.
            // Example: counter 12 gives a suffix of 0012, so two ids made in the same second
            // differ.
            return prefix + DateTime.Now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + (Interlocked.Increment(ref sequence) % 10000).ToString("0000", CultureInfo.InvariantCulture);
        }

        private void Save()
        {
            // Writes the whole list as JSON to the setting the constructor reads. It is called
            // only after a change, under the caller's lock.
            configurationService.SaveToDB(SettingNames.CREDITHANDLER_DEMO_ACCOUNTS, JsonConvert.SerializeObject(accounts), true, false);
        }
    }

    /// <summary>
    /// One entry of the CREDITHANDLER_DEMO_ACCOUNTS JSON, whose keys are these property names.
    /// </summary>
    internal class DemoAccount
    {
        public string AccountId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Stored and compared as a plain string.
        /// </summary>
        public string PinNumber { get; set; }
        public bool isEmailChecked { get; set; }
        public bool isSMSChecked { get; set; }
        public decimal Balance { get; set; }
        // Stored-value card numbers, barcodes and tokens that identify the account
        public List<string> Identities { get; set; } = new List<string>();
        /// <summary>
        /// Upper-cased promotion codes, checked before a redemption and added after one.
        /// </summary>
        public List<string> RedeemedPromoCodes { get; set; } = new List<string>();
    }
}
