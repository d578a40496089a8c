using System;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Language;

namespace Service.Device
{
    // Stands in for the kiosk's magnetic stripe card reader. Swipes come only through ManualCreditPayment (the manual
    // entry panel's test cards); a swipe without card data is a bad read.
    public class MagneticStripeReader : StandInDevice, IMagneticStripeReader
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public event EventHandler<CardData> CardRead;
        public event EventHandler<CardReadErrorTypes> CardReadError;

        // DEVICES_MAGNETICSTRIPEREADERMODEL "IngenicoUC285" gives that terminal, anything else the plain reader.
        public static IMagneticStripeReader Factory(IConfigurationService configurationService, IDeviceService deviceService, ILanguageService languageService)
        {
            if (!configurationService.GetValue(SettingNames.DEVICES_MAGNETICSTRIPEREADERENABLED, false))
            {
                return new MockMagneticStripeReader();
            }

            return configurationService.GetValue(SettingNames.DEVICES_MAGNETICSTRIPEREADERMODEL) == nameof(IngenicoUC285) ? new IngenicoUC285() : new MagneticStripeReader();
        }

        public virtual string GetSerialNumber()
        {
            return "MSR-STANDIN";
        }

        public string GetMfgSerialNumber()
        {
            return string.Empty;
        }

        public void ManualCreditPayment(CardData cardData)
        {
            if (cardData == null)
            {
                logger.Warn("Card swipe without data");
                Raise(() => CardReadError?.Invoke(this, CardReadErrorTypes.BadRead));
                return;
            }

            logger.Info("Card swiped: " + cardData.Track2Masked);
            Raise(() => CardRead?.Invoke(this, cardData));
        }
    }
}
