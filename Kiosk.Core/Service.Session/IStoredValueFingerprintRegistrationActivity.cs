/*
 * Activity that registers a list of fingerprint enrollment samples with a zip code for the info
 * transaction's account, or unregisters them, reporting success or a failure message.
 */
using System;
using System.Collections.Generic;
using Service.CreditHandler;
using Service.Device;

namespace Service.Session
{
    public interface IStoredValueFingerprintRegistrationActivity : ISessionActivity
    {
        event EventHandler FingerprintRegistrationSuccess;
        event EventHandler<string> FingerprintRegistrationFailure;

        void SetInfoTransaction(TransactionData infoTransaction);
        void RegisterFingerprint(List<FingerprintData> enrollment, string zipCode);
        void UnregisterFingerprint();
    }
}
