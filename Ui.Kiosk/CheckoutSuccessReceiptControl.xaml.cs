/*
 * Builds the receipt view, binds it to the CheckoutSuccessViewModel taken from the app's service
 * container, and on UserControl_Loaded picks one of two fixed widths for ReceiptBorder from the
 * screen's work area.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    public partial class CheckoutSuccessReceiptControl : UserControl
    {
        public CheckoutSuccessReceiptControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<CheckoutSuccessViewModel>();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
                // A work area narrower than 1080 units gets 620; 1080 or wider gets 890, so 1024
                // gives 620.
                if (SystemParameters.WorkArea.Width < 1080)
                    ReceiptBorder.Width = 620;
                else
                    ReceiptBorder.Width = 890;
        }
    }
}
