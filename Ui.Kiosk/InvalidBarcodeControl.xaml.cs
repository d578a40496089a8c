/*
 * Shows the invalid-barcode message bound to the DialogMessageViewModel from the app's service
 * provider. On load it picks a circular border on a canvas or a rectangular grid, using the
 * CIRCLE_PROCESSING application resource.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for InvalidBarcodeControl.xaml
    /// </summary>
    public partial class InvalidBarcodeControl : UserControl
    {
        /// <summary>
        /// True only if the resource exists and converts to the exact string "True"; a missing key
        /// yields null and so the grid layout.
        /// </summary>
        bool gridStyle = Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";
        public InvalidBarcodeControl()
        {
            this.InitializeComponent();
            this.DataContext = App.Current.Services.GetService<DialogMessageViewModel>();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
                if (gridStyle)
                {
                    CanvasOut.Visibility = Visibility.Visible;
                    RectangeleGrid.Visibility = Visibility.Hidden;
                    // The canvas size is read after the canvas is shown, and the border is squared
                    // to the shorter side: a 1000 by 700 canvas gives a 700 by 700 border.
                    double outHeight = CanvasOut.ActualHeight;
                    double outWidth = CanvasOut.ActualWidth;
                    if (outHeight > outWidth)
                    {
                        CircularBorder.Width = outWidth;
                        CircularBorder.Height = outWidth;
                    }
                    else
                    {
                        CircularBorder.Width = outHeight;
                        CircularBorder.Height = outHeight;
                    }
                }
                else
                {
                    CanvasOut.Visibility = Visibility.Hidden;
                    RectangeleGrid.Visibility = Visibility.Visible;
                }
        }
    }
}
