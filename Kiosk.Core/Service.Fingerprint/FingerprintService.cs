using System;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using DataModel.Repositories;
using NLog;
using Service.Configuration;
using Service.Device;

namespace Service.Fingerprint
{
    /// <summary>
    /// Keeps the accounts' fingerprint templates in the repository and finds the account of a scan.
    /// A template is the scanner's template data (Base64); a scan matches a stored template when the data are the same.
    /// </summary>
    public class FingerprintService : IFingerprintService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IEquipmentRepository repository;

        public event EventHandler ServiceStarted;

        public FingerprintService(IEquipmentRepository repository, IConfigurationService configurationService)
        {
            this.repository = repository;
        }

        public void Start()
        {
            logger.Info("FingerprintService Start");
            ServiceStarted?.Invoke(this, EventArgs.Empty);
        }

        public AccountFingerprint IdentifyFingerprint(byte[] fmd)
        {
            // Null or empty scan data matches nothing.
            if (fmd == null || fmd.Length == 0)
            {
                return null;
            }
            // Only exact data matches: a second scan of the same finger matches only when the
            // scanner gives identical data.
            return FindTemplate(Convert.ToBase64String(fmd));
        }

        public AccountFingerprint GetAccountFingerprint(string accountId)
        {
            // Returns the first stored fingerprint for the account, or null when there is none.
            return repository.GetAccountFingerprints().FirstOrDefault(f => f.AccountId == accountId);
        }

        /// <summary>
        /// Enrols the fingerprint of the scans for the account, replacing its former one. The scans must all give
        /// the same template, which no other account may have. Returns the stored record, or null when refused.
        /// </summary>
        public AccountFingerprint EnrollFingerprint(string accountId, string tokenData, List<FingerprintData> scans)
        {
            // A scan with no data counts as an empty template, so one empty scan among good ones
            // makes the set disagree.
            List<string> templates = scans.Select(s => Convert.ToBase64String(s.Fmd ?? Array.Empty<byte>())).Distinct().ToList();
            // Also refuses an empty scan list, which gives no template, and scans that are all
            // empty.
            if (templates.Count != 1 || templates[0].Length == 0)
            {
                logger.Warn($"FingerprintService - enrolment for account {accountId} refused: the {scans.Count} scans do not agree");
                return null;
            }
            // Enrolling the same fingerprint again for its own account is allowed and replaces the
            // record.
            AccountFingerprint owner = FindTemplate(templates[0]);
            if (owner != null && owner.AccountId != accountId)
            {
                logger.Warn($"FingerprintService - enrolment for account {accountId} refused: the fingerprint belongs to another account");
                return null;
            }

            AccountFingerprint fingerprint = new AccountFingerprint
            {
                AccountId = accountId,
                TokenData = tokenData,
                TemplateData = templates[0],
                Created = DateTime.Now
            };
            repository.UpsertAccountFingerprint(fingerprint);
            logger.Info($"FingerprintService - fingerprint enrolled for account {accountId}");
            return fingerprint;
        }

        private AccountFingerprint FindTemplate(string templateData)
        {
            // Reads every stored fingerprint on each lookup and returns the first with equal data.
            return repository.GetAccountFingerprints().FirstOrDefault(f => f.TemplateData == templateData);
        }

        public void RemoveFingerprint(string accountId)
        {
            repository.DeleteAccountFingerprint(accountId);
            logger.Info($"FingerprintService - fingerprint removed for account {accountId}");
        }
    }
}
