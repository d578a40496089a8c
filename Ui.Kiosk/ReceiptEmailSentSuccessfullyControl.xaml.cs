/*
 * Builds its XAML and binds it to ReceiptEmailSentSuccessfullyViewModel from App.Current.Services,
 * which must be set before construction.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class ReceiptEmailSentSuccessfullyControl : UserControl
    {
        public ReceiptEmailSentSuccessfullyControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ReceiptEmailSentSuccessfullyViewModel>();
        }
    }
}
