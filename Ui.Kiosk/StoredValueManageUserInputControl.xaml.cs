/*
 * Binds the view model from the service container and, when loaded, picks between a canvas ring
 * and a rectangle grid according to an application resource flag. In ring mode, only the circular
 * border is squared to the canvas's smaller side.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    /// <summary>
    /// StoredValueManageUserInputControl.xaml 的交互逻辑
    /// </summary>
    public partial class StoredValueManageUserInputControl : UserControl
    {
        /// <summary>
        /// Only a resource whose text is exactly "True" selects the ring. A missing resource or any
        /// other value selects the grid.
        /// </summary>
        private bool gridStyle = Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";

        public StoredValueManageUserInputControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<StoredValueManageUserInputViewModel>();
        }
        /// <summary>
        /// This is done on Loaded, since ActualWidth and ActualHeight are zero until layout has
        /// run.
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

                // For a 300-wide, 500-tall canvas, the border becomes 300×300 and the canvas is
                // centred vertically. Equal sides take the else branch.
                if (canvasOutHeight > canvasOutWidth)//為了永遠讓寬高相等才用正方形去計算三角函數 
                {
                    circumference = Math.PI * (canvasOutWidth - ellipseStrokeThickness);

                    CircularBorder.Width = canvasOutWidth;
                    CircularBorder.Height = canvasOutWidth;

                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    circumference = Math.PI * (canvasOutHeight - ellipseStrokeThickness);
                    CircularBorder.Width = canvasOutHeight;
                    CircularBorder.Height = canvasOutHeight;
                }
                var whiteLength = circumference * 0.9;
            }
            else
            {
                // Grid mode only changes visibility.
                CanvasOut.Visibility = Visibility.Hidden;
                RectangeleGrid.Visibility = Visibility.Visible;
            }
        }
    }
}
