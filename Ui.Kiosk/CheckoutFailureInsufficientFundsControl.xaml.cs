/*
 * Builds the insufficient-funds failure view, binding it to the
 * CheckoutFailureInsufficientFundsViewModel that the application's service provider resolves.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk;

public partial class CheckoutFailureInsufficientFundsControl : UserControl
{
    public CheckoutFailureInsufficientFundsControl()
    {
        InitializeComponent();
        DataContext = App.Current.Services.GetService<CheckoutFailureInsufficientFundsViewModel>();
    }
}
