/*
 * Contract for a stored-value account activity built around a current Transaction set through
 * SetTransaction. It looks up account info, optionally as a reload, registers or searches
 * accounts, updates info and recovers a PIN. Only lookup and registration report through success
 * and failure events carrying TransactionData. Handler methods take magnetic stripe, barcode and
 * fingerprint input, and a payment terminal session can be started.
 */
using System;
using Service.CreditHandler;
using Service.Device;

namespace Service.Session
{
    public interface IStoredValueActivity : ISessionActivity
    {
        event EventHandler<TransactionData> GetInfoSuccess;
        event EventHandler<TransactionData> GetInfoFailure;
        event EventHandler<TransactionData> RegistrationSuccess;
        event EventHandler<TransactionData> RegistrationFailure;

        TransactionData Transaction { get; }

        void GetInfo(bool reload = false);
        void SetTransaction(TransactionData transaction);
        void SetOffline();
        void Register(AccountInfo newRegistrant, bool register);
        void AccountSearch(AccountInfo searchRegistrant, bool login);
        void UpdateInfo(TransactionData transaction);
        void RecoverPin(AccountInfo accountInfo);
        void NayaxTerminal_StartSession();
        void MagneticStripeReader_MagstripeScanned(object sender, CardData cardData);
        void BarcodeScanner_BarcodeScanned(object sender, string barcode);
        void FingerPrintScanner_FingerPrintScanned(object sender, FingerprintData fingerprintData);
    }
}
