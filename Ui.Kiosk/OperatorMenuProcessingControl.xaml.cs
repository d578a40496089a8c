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

                var w = CanvasOut.ActualHeight;
                var h = CanvasOut.ActualWidth;
                var strokethickness = 35;
                double circumference;
                if (w > h) {
                    circumference = Math.PI * ((h - strokethickness));
                    RingCanvas.Width = h;
                    RingEllipse.Width = h;
                    RingEllipse.Height = h;
                    RingCanvas.Width = h;
                    RingCanvas.Height = h;
                    CircularBorder.Width = h;
                    CircularBorder.Height = h;
                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    circumference = Math.PI * ((w - strokethickness));
                    RingCanvas.Width = w;
                    RingEllipse.Width = w;
                    RingEllipse.Height = w;
                    RingCanvas.Width = w;
                    RingCanvas.Height = w;
                    CircularBorder.Width = w;
                    CircularBorder.Height = w;
                }
                
                // Line takes 90% of the circumference, the gap the rest
                double lineLength = circumference * 0.9; 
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
