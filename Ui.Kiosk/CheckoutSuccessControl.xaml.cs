/*
 * Builds the successful-checkout view and binds it to the CheckoutSuccessViewModel from the
 * application's service provider.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk;

public partial class CheckoutSuccessControl : UserControl
{
    public CheckoutSuccessControl()
    {
        InitializeComponent();
        DataContext = App.Current.Services.GetService<CheckoutSuccessViewModel>();
    }
}
