/*
 * Shows the add-credit processing view bound to AddCreditProcessingViewModel, and when the handler
 * below runs it shows either a dashed ring fitted to the canvas or a rectangular grid, chosen by
 * an application resource.
 */
using System;
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;

namespace Ui.Kiosk
{
    public partial class AddCreditProcessingControl : UserControl 
    {
        /// <summary>
        /// Evaluated once per instance from the CIRCLE_PROCESSING resource; anything other than the
        /// exact string "True", including no resource at all, selects the grid.
        /// </summary>
        private bool gridStyle = Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True" ? true : false;
        public AddCreditProcessingControl()
        {
            // This call is required by the designer.
            InitializeComponent();
            DataContext = App.Current.Services.GetService<AddCreditProcessingViewModel>();
        }

        private void Loadded(object sender, RoutedEventArgs e)
        {
            if (gridStyle)
            {
                CanvasOut.Visibility = Visibility.Visible;
                RectangeleGrid.Visibility = Visibility.Hidden;
                var _actualHeight = CanvasOut.ActualHeight;
                var _actualWidth = CanvasOut.ActualWidth;
                double _strokeThickness = 35;
                double strokeDashArray;
                // A taller canvas is limited by its width, so the square ring uses the width and
                // the canvas is centred vertically.
                if (_actualHeight > _actualWidth)
                {
                    // The centreline circumference, since the ellipse's stroke is drawn inside its
                    // bounds.
                    strokeDashArray = Math.PI * (_actualWidth - _strokeThickness);
                    RingCanvas.Width = _actualWidth;
                    RingEllipse.Width = _actualWidth;
                    RingEllipse.Height = _actualWidth;
                    RingCanvas.Width = _actualWidth;
                    RingCanvas.Height = _actualWidth;
                    CircularBorder.Width = _actualWidth;
                    CircularBorder.Height = _actualWidth;
                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    strokeDashArray = (Math.PI * (_actualHeight - _strokeThickness));
                    RingCanvas.Width = _actualHeight;
                    RingEllipse.Width = _actualHeight;
                    RingEllipse.Height = _actualHeight;
                    RingCanvas.Width = _actualHeight;
                    RingCanvas.Height = _actualHeight;
                    CircularBorder.Width = _actualHeight;
                    CircularBorder.Height = _actualHeight;
                }

                var fillRatio = 0.9; // (90%)
                var fillLength = strokeDashArray * fillRatio;
                var remainingLength = strokeDashArray - fillLength;
                // WPF measures dashes and gaps in multiples of the stroke thickness, hence the
                // division. Example: a 400×300 canvas gives π×(300−35)≈832.5, fill 749.3 and gap
                // 83.3, so dashes of 21 and gaps of 2 after flooring.
                RingEllipse.StrokeDashArray = new DoubleCollection(new double[] { Math.Floor(fillLength / _strokeThickness), Math.Floor(remainingLength / _strokeThickness) });
                RingEllipse.StrokeThickness = _strokeThickness;
            }
            else
            {
                CanvasOut.Visibility = Visibility.Hidden;
                RectangeleGrid.Visibility = Visibility.Visible;
            }
        }
    }
}
