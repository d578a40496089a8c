// Stands in for the VAST 2.0 classes of the Vengo ad network client: only the members ScreenSaverViewModel reads.
// VengoLibrary never returns one, since the stand-in has no ad to give.
namespace Vengo
{
    public class VAST
    {
        public VASTAD[] Ad { get; set; }
    }

    public class VASTAD
    {
        public object Item { get; set; }
        public string id { get; set; }
    }

    public class VASTADInLine
    {
        public VASTADInLineCreative[] Creatives { get; set; }
    }

    public class VASTADInLineCreative
    {
        public object Item { get; set; }
        public string id { get; set; }
    }

    public class VASTADInLineCreativeLinear
    {
        public VASTADInLineCreativeLinearMediaFile[] MediaFiles { get; set; }
    }

    public class VASTADInLineCreativeLinearMediaFile
    {
        public string Value { get; set; }
        public string id { get; set; }
        public string type { get; set; }
    }
}
