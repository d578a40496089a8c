/*
 * Registers or removes a fingerprint for the stored-value account held in infoTransaction, which
 * SetInfoTransaction must supply first. RegisterFingerprint enrolls the given scans under the
 * account id. On success it stores that id as the lookup's Token. Both operations end the same
 * way: Completed first, then the success or failure event. This means Completed listeners run
 * before the outcome is known. Focus and Unfocus only set the two flags.
 */
using System;
using System.Collections.Generic;
using NLog;
using Service.CreditHandler;
using Service.Device;
using Service.Fingerprint;
using Service.Session;

namespace Ui.Kiosk
{
    public class StoredValueFingerprintRegistrationActivity : IStoredValueFingerprintRegistrationActivity, ISessionActivity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both operations read StoredValueInfo.AccountId from this lookup. If it, or its
        /// StoredValueInfo, is null, the resulting exception is caught and reported as a failure.
        /// </summary>
        public TransactionData infoTransaction;

        private readonly ISessionService sessionService;
        private readonly IDeviceService deviceService;
        private readonly ICreditHandlerService creditHandler;
        private readonly IFingerprintService fingerprintService;

        public event EventHandler FingerprintRegistrationSuccess;
        public event EventHandler<string> FingerprintRegistrationFailure;

        public event EventHandler Completed;

        public bool IsCompleted { get; set; }
        public bool IsFocused { get; set; }

        public bool HasTimer
        {
            get { return true; }
        }

        public StoredValueFingerprintRegistrationActivity(ISessionService sessionService, IDeviceService deviceService, ICreditHandlerService creditHandler, IFingerprintService fingerprintService)
        {
            this.sessionService = sessionService;
            this.deviceService = deviceService;
            this.creditHandler = creditHandler;
            this.fingerprintService = fingerprintService;
            IsCompleted = true;
        }

        // The registration view collects the scans itself; being focused only takes the scanner from StoredValueActivity.
        public void Focus()
        {
            logger.Info("StoredValueFingerprintRegistrationActivity Focus");
            IsFocused = true;
            IsCompleted = false;
        }

        public void Unfocus()
        {
            logger.Info("StoredValueFingerprintRegistrationActivity Unfocus");
            IsFocused = false;
        }

        public void SetInfoTransaction(TransactionData infoTransaction)
        {
            this.infoTransaction = infoTransaction;
        }

        public void RegisterFingerprint(List<FingerprintData> enrollment, string zipCode)
        {
            sessionService.ActivityDetected(this, "StoredValueFingerprintRegistrationActivity RegisterFingerprint");
            try
            {
                var accountId = infoTransaction.StoredValueInfo.AccountId;
                // The account id goes in as both of the first two arguments. A null answer counts
                // as failure and any other answer as success.
                if (fingerprintService.EnrollFingerprint(accountId, accountId, enrollment) == null)
                {
                    Completed?.Invoke(this, EventArgs.Empty);
                    // Failure carries a null message on every path here, so a refused enrollment
                    // and an exception look the same to listeners.
                    FingerprintRegistrationFailure?.Invoke(this, null);
                    return;
                }
                // Token is set only after a successful enrollment, to the account id itself, so a
                // failed attempt leaves the lookup's Token unchanged.
                infoTransaction.Token = accountId;

                Completed?.Invoke(this, EventArgs.Empty);
                FingerprintRegistrationSuccess?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "StoredValueFingerprintRegistrationActivity RegisterFingerprint - Registration failed");
                Completed?.Invoke(this, EventArgs.Empty);
                FingerprintRegistrationFailure?.Invoke(this, null);
            }
        }

        public void UnregisterFingerprint()
        {
            sessionService.ActivityDetected(this, "StoredValueFingerprintRegistrationActivity UnregisterFingerprint");
            try
            {
                // Removal gives no answer to check: unless the call throws, the outcome is
                // reported as success.
                fingerprintService.RemoveFingerprint(infoTransaction.StoredValueInfo.AccountId);

                Completed?.Invoke(this, EventArgs.Empty);
                FingerprintRegistrationSuccess?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "StoredValueFingerprintRegistrationActivity UnregisterFingerprint - Removal failed");
                Completed?.Invoke(this, EventArgs.Empty);
                FingerprintRegistrationFailure?.Invoke(this, null);
            }
        }

        public void Complete()
        {
            // Unlike the reload and promo activities, Complete keeps infoTransaction, so a later
            // operation reuses the same lookup unless SetInfoTransaction replaces it.
            IsCompleted = true;
        }
    }
}
