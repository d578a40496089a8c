/*
 * Registration-success view that shares DialogMessageViewModel. On Loadded it shows either the
 * circular or the rectangular layout, as set by the CIRCLE_PROCESSING resource. In circle mode
 * CircularBorder becomes a square as large as the smaller side of CanvasOut.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    public partial class FingerprintRegistrationSuccessControl : UserControl
    {
        /// <summary>
        /// Computed once per control; it is false unless the resource's text is exactly "True".
        /// </summary>
        private bool gridStyle = Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";
        public FingerprintRegistrationSuccessControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<DialogMessageViewModel>();
        }

        private void Loadded(object sender, RoutedEventArgs e)
        {
            if (gridStyle)
            {
                CanvasOut.Visibility = Visibility.Visible;
                RectangeleGrid.Visibility = Visibility.Collapsed;

                double outHeight = CanvasOut.ActualHeight;
                double outWidth = CanvasOut.ActualWidth;

                // A 1000 wide by 1200 high canvas takes this branch and gets a 1000 by 1000
                // border.
                if (outHeight > outWidth)
                {
                    CircularBorder.Width = outWidth;
                    CircularBorder.Height = outWidth;
                }
                else
                {
                    CircularBorder.Width = outHeight;
                    CircularBorder.Height = outHeight;
                }
            }
            else
            {
                CanvasOut.Visibility = Visibility.Collapsed;
                RectangeleGrid.Visibility = Visibility.Visible;
            }


        }
    }
}
