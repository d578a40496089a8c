/*
 * Turns a card swipe into the value a stored-value card registration screen needs. While focused,
 * it listens to the magnetic stripe reader and, when the credit handler's client is a CastlesPay,
 * to that client's CardSwiped as well, and both feed one handler. The handler has the credit
 * handler classify the card. It raises CardSwiped with the masked track 2 for a stored-value card,
 * and with an empty string otherwise. Focus sets IsCompleted to false, and only Complete sets it
 * back to true.
 */
using System;
using NLog;
using Service.CreditHandler;
using Service.Device;
using Service.Session;

namespace Ui.Kiosk
{
    public class SVCRegistrationActivity : ISVCRegistrationActivity, ISessionActivity
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly ISessionService sessionService;
        private readonly IDeviceService deviceService;
        private readonly ICreditHandlerService creditHandler;

        private IMagneticStripeReader magneticStripeReader;

        public event EventHandler<string> CardSwiped;
        public event EventHandler Completed;

        public bool IsCompleted { get; set; }
        public bool IsFocused { get; private set; }

        public bool HasTimer
        {
            get { return true; }
        }

        public SVCRegistrationActivity(ISessionService sessionService, IDeviceService deviceService, ICreditHandlerService creditHandler)
        {
            this.sessionService = sessionService;
            this.deviceService = deviceService;
            this.creditHandler = creditHandler;
            // Starts out completed, so the activity reads as finished until the first Focus.
            IsCompleted = true;
        }

        public void Focus()
        {
            logger.Info("SVCRegistrationActivity Focus - Attaching MSR");
            // The reader is fetched on each Focus and kept, so that Unfocus detaches from that
            // same instance.
            magneticStripeReader = deviceService.GetDevice<IMagneticStripeReader>();
            magneticStripeReader.CardRead += MagneticStripeReader_MagstripeScanned;

            if (creditHandler.Client is CastlesPay)
            {
                ((CastlesPay)creditHandler.Client).CardSwiped += MagneticStripeReader_MagstripeScanned;
            }

            IsFocused = true;
            IsCompleted = false;
        }

        public void Unfocus()
        {
            logger.Info("SVCRegistrationActivity Unfocus - Detaching MSR");
            IsFocused = false;
            // Covers an Unfocus that comes before any Focus, when no reader has been fetched.
            if (magneticStripeReader != null)
            {
                magneticStripeReader.CardRead -= MagneticStripeReader_MagstripeScanned;
            }

            if (creditHandler.Client is CastlesPay)
            {
                ((CastlesPay)creditHandler.Client).CardSwiped -= MagneticStripeReader_MagstripeScanned;
            }
        }

        private void MagneticStripeReader_MagstripeScanned(object sender, CardData cardData)
        {
            sessionService.ActivityDetected(this, "SVCRegistrationActivity MagStripeScanned");
            try
            {
                // An exception here, or anywhere before the event is raised, is caught below and
                // reported as an empty string, just like a rejected card.
                creditHandler.GetCardDataType(cardData);

                if (cardData.CardType == CardType.StoredValue && !string.IsNullOrEmpty(cardData.Track2Masked))
                {
                    CardSwiped?.Invoke(this, cardData.Track2Masked);
                }
                else
                {
                    // A card that is not stored-value, or has no masked track 2, is reported as an
                    // empty string. On every path, that empty value is the only sign of a rejected
                    // swipe.
                    logger.Warn("SVCRegistrationActivity MagStripeScanned - Invalid CardType " + cardData.CardType.ToString());
                    CardSwiped?.Invoke(this, string.Empty);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "SVCRegistrationActivity MagStripeScanned - An unhandled exception has occurred");
                CardSwiped?.Invoke(this, string.Empty);
            }
        }

        public void Complete()
        {
            IsCompleted = true;
        }
    }
}
