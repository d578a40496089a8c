/*
 * Builds the unregistered-barcode failure view, binding it to the
 * CheckoutFailureNotRegisteredBarcodeViewModel that the application's service provider resolves.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk;

public partial class CheckoutFailureNotRegisteredBarcodeControl : UserControl
{
    public CheckoutFailureNotRegisteredBarcodeControl()
    {
        InitializeComponent();
        DataContext = App.Current.Services.GetService<CheckoutFailureNotRegisteredBarcodeViewModel>();
    }
}
