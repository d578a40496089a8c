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

        bool gridStyle = (Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True") ? true : false;

        private void Loadded(object sender, RoutedEventArgs e)
        {
            if (gridStyle)
            {
                CanvasOut.Visibility = Visibility.Visible;
                RectangeleGrid.Visibility = Visibility.Collapsed;
                const double localcircelRatio = 0.9;

                var localcHight = CanvasOut.ActualHeight;
                var localcWidth = CanvasOut.ActualWidth;
                const double localoutSize = 35.0;


                double localCircumference;
                if (localcHight > localcWidth)
                {
                    localCircumference = Math.PI * (localcWidth - localoutSize);
                    CircularBorder.Width = localcWidth;
                    CircularBorder.Height = localcWidth;
                    CanvasOut.VerticalAlignment = VerticalAlignment.Center;
                }
                else
                {
                    localCircumference = Math.PI * (localcHight - localoutSize);
                    CircularBorder.Width = localcHight;
                    CircularBorder.Height = localcHight;
                }




                var localRingPart = localCircumference * localcircelRatio;

            }
            else
            {
                CanvasOut.Visibility = Visibility.Collapsed;
                RectangeleGrid.Visibility = Visibility.Visible;
            }
        }

        
    }
}
