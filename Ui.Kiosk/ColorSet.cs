using System.Windows.Media;

namespace Ui.Kiosk
{
    // The banner colours of a screen saver slide: background and text.
    public class ColorSet
    {
        /// <summary>
        /// Neither brush has a default; both stay null until set.
        /// </summary>
        public SolidColorBrush Primary { get; set; }
        public SolidColorBrush Secondary { get; set; }
    }
}
