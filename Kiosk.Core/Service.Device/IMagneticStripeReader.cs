/*
 * A card swipe reader: CardRead gives each swipe's tracks, and CardReadError reports a failed read
 * such as BadRead.
 */
using System;

namespace Service.Device
{
    public interface IMagneticStripeReader : IDevice
    {
        event EventHandler<CardData> CardRead;
        event EventHandler<CardReadErrorTypes> CardReadError;

        string GetSerialNumber();
        string GetMfgSerialNumber();
        void ManualCreditPayment(CardData cardData);
    }
}
