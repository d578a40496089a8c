/*
 * Chooses one of two processing indicators when the control loads, either a ring drawn on a canvas
 * or a rectangle grid, based on an application resource flag. The constructor only binds the view
 * model from the service container. In ring mode, the loaded handler squares the ring parts to the
 * canvas's smaller side and then builds a dashed stroke from that size.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ui.Kiosk
{
    /// <summary>
    /// RestartingServicesControl.xaml interaction logic
    /// </summary>
    public partial class RestartingServicesControl : UserControl
    {
        /// <summary>
        /// This is read once per instance. It is true only when the resource's text is exactly
        /// "True", so a missing resource or any other value selects the grid.
        /// </summary>
        private bool gridStyle = Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";
        public RestartingServicesControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<RestartingServicesViewModel>();
        }

        /// <summary>
        /// This runs on Loaded because ActualWidth and ActualHeight are measured only after layout
        /// and are zero before it.
        /// </summary>
        private void Loadded(object sender, RoutedEventArgs e)
        {
            if (gridStyle)
            {
                //Ring line //Ellipse
                CanvasOut.Visibility = Visibility.Visible;
                RectangeleGrid.Visibility = Visibility.Hidden;

                var canvasOutHeight = CanvasOut.ActualHeight;
                var canvasOutWidth = CanvasOut.ActualWidth;
                double ellipseStrokeThickness = 34 + 1;
                double circumference;

                // The smaller side is used, and equal sides fall to the else branch. Only the
                // taller case also centres the canvas vertically.
                if (canvasOutHeight > canvasOutWidth)//為了永遠讓寬高相等才用正方形去計算三角函數 
                {
                    // Subtracting the stroke thickness gives the diameter through the middle of
                    // the stroke, because an Ellipse draws its stroke inside its bounds.
                    circumference = Math.PI * (canvasOutWidth - ellipseStrokeThickness);
                    RingCanvas.Width = canvasOutWidth;
                    RingEllipse.Width = canvasOutWidth;
                    RingEllipse.Height = canvasOutWidth;

                    RingCanvas.Width = canvasOutWidth;
                    RingCanvas.Height = canvasOutWidth;

                    CircularBorder.Width = canvasOutWidth;
                    CircularBorder.Height = canvasOutWidth;

                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    circumference = Math.PI * (canvasOutHeight - ellipseStrokeThickness);
                    RingCanvas.Width = canvasOutHeight;
                    RingEllipse.Width = canvasOutHeight;
                    RingEllipse.Height = canvasOutHeight;

                    RingCanvas.Width = canvasOutHeight;
                    RingCanvas.Height = canvasOutHeight;

                    CircularBorder.Width = canvasOutHeight;
                    CircularBorder.Height = canvasOutHeight;
                }
                // The ring is split 90% dash and 10% gap. For a 400×300 canvas, π×(300−35)≈832.5,
                // which gives 749.3 for the dash and 83.3 for the gap.
                var whiteLength = circumference * 0.9;
                var grayLength = circumference - whiteLength;

                // Dash array entries count in stroke thicknesses, hence the division: 749.3/35
                // floors to 21 and 83.3/35 floors to 2. One dash-gap cycle (23×35=805) is then a
                // little shorter than the ring.
                RingEllipse.StrokeDashArray = new DoubleCollection()
                {
                    Math.Floor(whiteLength / ellipseStrokeThickness),
                    Math.Floor(grayLength / ellipseStrokeThickness)
                };
                RingEllipse.StrokeThickness = ellipseStrokeThickness;

            }
            else
            {
                // Grid mode only swaps visibility; no sizes are changed.
                CanvasOut.Visibility = Visibility.Hidden;
                RectangeleGrid.Visibility = Visibility.Visible;
            }
        }
    }
}
