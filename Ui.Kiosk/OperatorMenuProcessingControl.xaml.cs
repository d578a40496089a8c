/*
 * Shows the processing dialog bound to DialogMessageViewModel, laid out as a rectangular grid or,
 * when CIRCLE_PROCESSING is "True", as a ring. For the ring, Loaded sizes the canvas, ellipse and
 * border to a square of the canvas's smaller side. It then builds a dashed stroke whose dash
 * lengths come from that side and the stroke thickness.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for OperatorMenuProcessingControl.xaml
    /// </summary>
    public partial class OperatorMenuProcessingControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Only the exact text "True" selects the ring; a missing resource selects the grid.
        /// </summary>
        private bool gridStyle = App.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";
        public OperatorMenuProcessingControl()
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

                var height = CanvasOut.ActualHeight;
                var width = CanvasOut.ActualWidth;
                // Stroke width in pixels, which also scales the dash lengths below.
                var strokethickness = 35;
                double circumference;
                if (height > width) {
                    // WPF draws an ellipse's stroke inside its bounds, so the stroke's centre line
                    // has a diameter of side minus thickness.
                    circumference = Math.PI * ((width - strokethickness));
                    RingCanvas.Width = width;
                    RingEllipse.Width = width;
                    RingEllipse.Height = width;
                    RingCanvas.Width = width;
                    RingCanvas.Height = width;
                    CircularBorder.Width = width;
                    CircularBorder.Height = width;
                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    circumference = Math.PI * ((height - strokethickness));
                    RingCanvas.Width = height;
                    RingEllipse.Width = height;
                    RingEllipse.Height = height;
                    RingCanvas.Width = height;
                    RingCanvas.Height = height;
                    CircularBorder.Width = height;
                    CircularBorder.Height = height;
                }
                
                // Line takes 90% of the circumference, the gap the rest
                double lineLength = circumference * 0.9; 
                // For a 400-pixel side, the circumference is π·365 ≈ 1146.7, giving a line of
                // 1032.0 and a gap of 114.7. Dividing by 35 and flooring gives dashes of 29 and 3,
                // because WPF measures StrokeDashArray in multiples of StrokeThickness.
                double gapLength = circumference - lineLength;

 
                // Dash pattern: [lineLength, gapLength, ...]
                RingEllipse.StrokeDashArray = new DoubleCollection(new[] { Math.Floor(lineLength/strokethickness), Math.Floor(gapLength/strokethickness) });
                RingEllipse.StrokeThickness = strokethickness;
            }
            else
            {
                CanvasOut.Visibility = Visibility.Collapsed;
                RectangeleGrid.Visibility = Visibility.Visible;
            }
        }
    }
}
