/*
 * Shows the e-mail validation failure screen. Beyond loading its XAML, it only takes its view
 * model from the app's service container.
 */
using System.Windows.Controls;

using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for ReceiptEmailValidationFailedControl.xaml
    /// </summary>
    public partial class ReceiptEmailValidationFailedControl : UserControl
    {
        public ReceiptEmailValidationFailedControl()
        {
            
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ReceiptEmailValidationFailedViewModel>();
        }
    }
}
