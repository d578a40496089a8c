/*
 * A switched-off swipe reader: neither CardRead nor CardReadError is ever raised, both serial
 * numbers are empty strings, and ManualCreditPayment ignores the card data.
 */
using System;

namespace Service.Device
{
    public class MockMagneticStripeReader : MockDevice, IMagneticStripeReader
    {
        public event EventHandler<CardData> CardRead;
        public event EventHandler<CardReadErrorTypes> CardReadError;

        public string GetSerialNumber()
        {
            return string.Empty;
        }

        public string GetMfgSerialNumber()
        {
            return string.Empty;
        }

        public void ManualCreditPayment(CardData cardData)
        {
        }
    }
}
