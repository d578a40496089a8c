/*
 * Dialog view bound to DialogMessageViewModel. Its Loadded handler shows either a circular layout
 * (CanvasOut) or a rectangular one (RectangeleGrid), chosen by the CIRCLE_PROCESSING application
 * resource. In circle mode CircularBorder becomes a square whose side is the smaller dimension of
 * CanvasOut. When the canvas is taller than it is wide, the canvas is also centred vertically.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    public partial class DialogMessageControl : UserControl
    {
        /// <summary>
        /// Set once per instance, when the field is initialised. It is true only when the resource
        /// exists and its text is exactly "True". A missing resource gives null and so false, and a
        /// lower-case "true" also gives false.
        /// </summary>
        private bool gridStyle = Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";
        public DialogMessageControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<DialogMessageViewModel>();
        }

        private void Loadded(object sender, RoutedEventArgs e)
        {
            // Exactly one of the two layouts is made visible and the other collapsed, so they
            // never show together.
            if (gridStyle)
            {
                CanvasOut.Visibility = Visibility.Visible;
                RectangeleGrid.Visibility = Visibility.Collapsed;

                // These sizes come from the most recent layout pass of CanvasOut.
                double outHeight = CanvasOut.ActualHeight;
                double outWidth = CanvasOut.ActualWidth;

                // Calcola la circonferenza
                double strokeThickness = 35; // Spessore desiderato del bordo
                double circumference;
                // The shorter side sets the diameter so the square fits both ways. A 400 wide by
                // 600 high canvas takes this branch and gets a 400 by 400 border. Equal sides go
                // to the else branch with the same result.
                if (outHeight > outWidth)
                {
                    circumference = Math.PI * (outWidth - strokeThickness);
                    CircularBorder.Width = outWidth; // Larghezza desiderata del cerchio
                    CircularBorder.Height = outWidth; // Altezza desiderata del cerchio
                                                      // Centra il cerchio nell'elemento padre
                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    circumference = Math.PI * (outHeight - strokeThickness);
                    CircularBorder.Width = outHeight; // Larghezza desiderata del cerchio
                    CircularBorder.Height = outHeight; // Altezza desiderata del cerchio
                }

                // Calcola la dimensione del cerchio che occupa il 90%% della circonferenza totale
                double circlePercentage = 0.9;

                double circleSize = circumference * circlePercentage;
            }
            else
            {
                CanvasOut.Visibility = Visibility.Collapsed;
                RectangeleGrid.Visibility = Visibility.Visible;
            }
        }
    }
}
