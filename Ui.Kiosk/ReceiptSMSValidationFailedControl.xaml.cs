/*
 * Builds its XAML and binds to ReceiptSMSValidationFailedViewModel, resolved from
 * App.Current.Services, which must already be set.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class ReceiptSMSValidationFailedControl : UserControl
    {
        public ReceiptSMSValidationFailedControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ReceiptSMSValidationFailedViewModel>();
        }
    }
}
