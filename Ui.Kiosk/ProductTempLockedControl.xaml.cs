/*
 * Shows a waiting view in one of two layouts picked by an application-wide resource: a square
 * circular border on a canvas, or a rectangular grid. The view model comes from the app's service
 * container.
 */
using System;
using System.Windows;

using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for ProductTempLockedControl.xaml
    /// </summary>
    public partial class ProductTempLockedControl
    {
        public ProductTempLockedControl()
        {

            InitializeComponent();
            DataContext = App.Current.Services.GetService<DialogMessageViewModel>();

        }

        /// <summary>
        /// Read once per instance, before the constructor body runs. A missing resource gives null
        /// and so false, and only the exact string "True" picks the circle.
        /// </summary>
        bool gridStyle = (Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True") ? true : false;

        private void Loadded(object sender, RoutedEventArgs e)
        {
            if (gridStyle)
            {
                CanvasOut.Visibility = Visibility.Visible;
                RectangeleGrid.Visibility = Visibility.Collapsed;

                var localcHight = CanvasOut.ActualHeight;
                var localcWidth = CanvasOut.ActualWidth;


                // Takes the smaller canvas side so the border stays square and fits. With height
                // 600 and width 400 it becomes 400 by 400 and is centered vertically. Equal sides
                // take the else branch.
                if (localcHight > localcWidth)
                {
                    CircularBorder.Width = localcWidth;
                    CircularBorder.Height = localcWidth;
                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    CircularBorder.Width = localcHight;
                    CircularBorder.Height = localcHight;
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
