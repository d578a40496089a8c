/*
 * Registration-in-progress view bound to FingerprintRegistrationProcessingViewModel. Its Loadded
 * handler picks the circular or the rectangular layout from CIRCLE_PROCESSING. In circle mode it
 * sizes RingCanvas, RingEllipse and CircularBorder to a square of the canvas's smaller side. It
 * then gives RingEllipse a 35-unit stroke dashed so that roughly 90% of the ring is drawn and the
 * rest is left as a gap.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ui.Kiosk
{
    public partial class FingerprintRegistrationProcessingControl : UserControl
    {
        /// <summary>
        /// Exactly "True" selects the ring layout; a missing resource or any other text selects the
        /// grid.
        /// </summary>
        private bool gridStyle = Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";
        public FingerprintRegistrationProcessingControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<FingerprintRegistrationProcessingViewModel>();
        }

        private void Loadded(object sender, RoutedEventArgs e)
        {
            if (gridStyle)
            {
                CanvasOut.Visibility = Visibility.Visible;
                RectangeleGrid.Visibility = Visibility.Collapsed;

                double outHeight = CanvasOut.ActualHeight;
                double outWidth = CanvasOut.ActualWidth;

                // Calcola la circonferenza
                double strokeThickness = 35; // Spessore desiderato del bordo
                double circumference;
                // An Ellipse draws its stroke inside its bounds, so the stroke's centre line has a
                // diameter of the side minus 35. A 300 side gives π × 265 ≈ 832.5.
                if (outHeight > outWidth)
                {
                    circumference = Math.PI * (outWidth - strokeThickness);
                    RingCanvas.Width = outWidth;
                    RingEllipse.Width = outWidth;
                    RingEllipse.Height = outWidth;
                    RingCanvas.Width = outWidth;
                    RingCanvas.Height = outWidth;
                    CircularBorder.Width = outWidth; // Larghezza desiderata del cerchio
                    CircularBorder.Height = outWidth; // Altezza desiderata del cerchio
                                                      // Centra il cerchio nell'elemento padre
                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    circumference = Math.PI * (outHeight - strokeThickness);
                    RingCanvas.Width = outHeight;
                    RingEllipse.Width = outHeight;
                    RingEllipse.Height = outHeight;
                    RingCanvas.Width = outHeight;
                    RingCanvas.Height = outHeight;
                    CircularBorder.Width = outHeight; // Larghezza desiderata del cerchio
                    CircularBorder.Height = outHeight; // Altezza desiderata del cerchio
                }

                // Calcola la dimensione del cerchio che occupa il 90%% della circonferenza totale
                double circlePercentage = 0.9;

                // From 832.5, 90% gives about 749.3 drawn and about 83.3 left over.
                double circleSize = circumference * circlePercentage;
                double remainingSpace = circumference - circleSize;

                // Calcola il numero di "dash" e lo spazio tra di essi
                RingEllipse.StrokeDashArray = new DoubleCollection(new double[] { Math.Floor(circleSize / strokeThickness), Math.Floor(remainingSpace / strokeThickness) });
                // The dash lengths above were computed in units of this same thickness, so
                // changing only this value would rescale every dash.
                RingEllipse.StrokeThickness = strokeThickness;
            }
            else
            {
                CanvasOut.Visibility = Visibility.Collapsed;
                RectangeleGrid.Visibility = Visibility.Visible;
            }
        }


    }
}
