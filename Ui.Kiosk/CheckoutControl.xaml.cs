/*
 * Builds the checkout view and binds it to the CheckoutViewModel resolved from the application's
 * service provider.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk;

public partial class CheckoutControl : UserControl
{
    public CheckoutControl()
    {
        InitializeComponent();
        DataContext = App.Current.Services.GetService<CheckoutViewModel>();
    }
}
