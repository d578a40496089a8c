/*
 * Shows promo code processing as either a rectangular grid or a ring, chosen by an
 * application-wide resource read when the instance is created. In ring mode, the load handler
 * sizes the canvas, ellipse and border to the smaller canvas side. It then turns the ellipse
 * stroke into a dashed ring whose dash and gap follow from that size.
 */
using System;
using System.Windows;
using System.Windows.Media;

using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for RedeemPromoCodeProcessingControl.xaml
    /// </summary>
    public partial class RedeemPromoCodeProcessingControl
    {
        public RedeemPromoCodeProcessingControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<RedeemPromoCodeProcessingViewModel>();
        }

        /// <summary>
        /// Only the exact string "True" picks the ring. A missing resource gives null and so false.
        /// </summary>
        bool gridStyle = (Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True")? true :false;

        private void Loadded(object sender, RoutedEventArgs e)
        {
            if (gridStyle)
            {
                CanvasOut.Visibility = Visibility.Visible;
                RectangeleGrid.Visibility = Visibility.Collapsed;
                const double circelRatio = 0.9;

                // ActualHeight and ActualWidth are zero until layout has measured the canvas, so
                // running before that would size everything to zero.
                var cHight = CanvasOut.ActualHeight;
                var cWidth = CanvasOut.ActualWidth;
                const double outSize = 35.0;

                double circumference;
                if (cHight > cWidth)
                {
                    circumference = Math.PI * (cWidth - outSize);
                    RingCanvas.Width = cWidth;
                    RingEllipse.Width = cWidth;
                    RingEllipse.Height = cWidth;
                    RingCanvas.Width = cWidth;
                    RingCanvas.Height = cWidth;
                    CircularBorder.Width = cWidth;
                    CircularBorder.Height = cWidth;
                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    circumference = Math.PI * (cHight - outSize);
                    RingCanvas.Width = cHight;
                    RingEllipse.Width = cHight;
                    RingEllipse.Height = cHight;
                    RingCanvas.Width = cHight;
                    RingCanvas.Height = cHight;
                    CircularBorder.Width = cHight;
                    CircularBorder.Height = cHight;
                }


                // Dash lengths count in multiples of the stroke thickness, hence the division by
                // 35. With a 400-unit side, the circumference is π×365 ≈ 1146.7, the ring part ≈
                // 1032.0 and the gap ≈ 114.7. Flooring gives a dash of 29 and a gap of 3
                // thicknesses.
                var ringPart = circumference * circelRatio;
                var gapPart = circumference - ringPart;
                RingEllipse.StrokeDashArray = new DoubleCollection(new double[] { Math.Floor(ringPart / outSize), Math.Floor(gapPart / outSize) });
                RingEllipse.StrokeThickness = outSize;
            }
            else
            {
                CanvasOut.Visibility = Visibility.Collapsed;
                RectangeleGrid.Visibility = Visibility.Visible;
            }

           
        }
    }
}
