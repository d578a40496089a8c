/*
 * Shows the no-collections dialog in one of two layouts chosen by the CIRCLE_PROCESSING
 * application resource, with DialogMessageViewModel from the service container as its data
 * context. On load it shows either a circular canvas sized to a square or the rectangular grid.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for NoCollectionsPostedControl.xaml
    /// </summary>
    public partial class NoCollectionsPostedControl : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Read once per instance. Only a resource whose text is exactly "True" selects the circle
        /// layout, and a missing resource gives false.
        /// </summary>
        private bool gridStyle = App.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";
        public NoCollectionsPostedControl()
        {
            InitializeComponent();            
            this.DataContext = App.Current.Services.GetService<DialogMessageViewModel>();
        }

        
        
        private void Loadded(object sender, RoutedEventArgs e)
        {
            if (gridStyle)
            {
                CanvasOut.Visibility = Visibility.Visible;
                RectangeleGrid.Visibility = Visibility.Collapsed;

                // ActualWidth and ActualHeight are zero until layout has run, so sizing waits for
                // Loaded. The border takes the smaller side to stay square, so a 400x600 canvas
                // gives 400x400, centred vertically.
                var height = CanvasOut.ActualHeight;
                var width = CanvasOut.ActualWidth;
                if (height > width)
                {
                    CircularBorder.Width = width;
                    CircularBorder.Height = width;
                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    CircularBorder.Width = height;
                    CircularBorder.Height = height;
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
