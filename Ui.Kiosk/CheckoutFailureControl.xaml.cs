/*
 * Builds the checkout failure view and sets its DataContext to the CheckoutFailureViewModel taken
 * from the application's service provider.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk;

public partial class CheckoutFailureControl : UserControl
{
    public CheckoutFailureControl()
    {
        InitializeComponent();
        DataContext = App.Current.Services.GetService<CheckoutFailureViewModel>();
    }
}
