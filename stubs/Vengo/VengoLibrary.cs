// Stands in for the Vengo ad network client. The network is out of reach here, so it has no ad to give:
// AdRequest returns null (the screen saver then shows its own slides), AdMedia returns null, tracking does nothing.
namespace Vengo
{
    public class VengoLibrary
    {
        public const string EVENT_START = "start";
        public const string EVENT_FIRST_QUARTILE = "firstQuartile";
        public const string EVENT_MIDPOINT = "midpoint";
        public const string EVENT_THIRD_QUARTILE = "thirdQuartile";
        public const string EVENT_COMPLETE = "complete";

        public VengoLibrary(string uri, string orgId, string adUnitId)
        {
        }

        public VAST AdRequest()
        {
            return null;
        }

        public byte[] AdMedia(string mediaUri)
        {
            return null;
        }

        public void AdPlay(string adId)
        {
        }

        public void AdTracking(string adId, string creativeId, string trackingEvent)
        {
        }
    }
}
