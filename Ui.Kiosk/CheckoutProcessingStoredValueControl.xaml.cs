/*
 * Shows the stored-value processing view bound to CheckoutProcessingStoredValueViewModel and, once
 * Loadded runs, displays either a dashed ring or a rectangular grid. The CIRCLE_PROCESSING
 * application resource must read "True" for the ring, which is then made a square matching
 * CanvasOut's shorter side.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;
using static System.Math;

namespace Ui.Kiosk;

public partial class CheckoutProcessingStoredValueControl : UserControl
{
    /// <summary>
    /// Fixed for the control's lifetime; without the resource, ?. returns null and the grid style
    /// results.
    /// </summary>
    private readonly bool gridStyle = Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";

    public CheckoutProcessingStoredValueControl()
    {
        InitializeComponent();
        DataContext = App.Current.Services.GetService<CheckoutProcessingStoredValueViewModel>();
    }

    private void Loadded(object sender, RoutedEventArgs e)
    {
        if (gridStyle)
        {
            CanvasOut.Visibility = Visibility.Visible;
            RectangeleGrid.Visibility = Visibility.Collapsed;

            // Layout supplies these values, so they are taken at load rather than in the
            // constructor.
            var lHeight = CanvasOut.ActualHeight;
            var lWidth = CanvasOut.ActualWidth;
            var strokeThickness = 35;
            double circle;

            // The ring's diameter follows the narrower dimension; when height is larger the canvas
            // is centred vertically.
            if (lHeight > lWidth)
            {
                circle = (PI * (lWidth - strokeThickness));
                RingCanvas.Width = lWidth;
                RingEllipse.Width = lWidth;
                RingEllipse.Height = lWidth;
                RingCanvas.Width = lWidth;
                RingCanvas.Height = lWidth;
                CircularBorder.Width = lWidth;
                CircularBorder.Height = lWidth;
                CanvasOut.VerticalAlignment = VerticalAlignment.Center;
            }
            else
            {
                circle = (PI * (lHeight - strokeThickness));
                RingCanvas.Width = lHeight;
                RingEllipse.Width = lHeight;
                RingEllipse.Height = lHeight;
                RingCanvas.Width = lHeight;
                RingCanvas.Height = lHeight;
                CircularBorder.Width = lHeight;
                CircularBorder.Height = lHeight;
            }

            // Ninety percent of the centre-line circumference is dash and ten percent gap, each
            // expressed in multiples of the 35-pixel stroke as StrokeDashArray requires. Example:
            // side 200 gives circle ≈ 518.4, dash 466.5 → 13, gap 51.8 → 1.
            var dashLength = circle * .9;
            var gapLength = circle - dashLength;
            RingEllipse.StrokeDashArray = new DoubleCollection(new List<double>
                { Floor(dashLength / strokeThickness), Floor(gapLength / strokeThickness) });
            RingEllipse.StrokeThickness = strokeThickness;
        }
        else
        {
            CanvasOut.Visibility = Visibility.Collapsed;
            RectangeleGrid.Visibility = Visibility.Visible;
        }
    }
}
