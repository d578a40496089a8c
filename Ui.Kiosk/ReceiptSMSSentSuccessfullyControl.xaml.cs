/*
 * Loads its XAML and takes ReceiptSMSSentSuccessfullyViewModel from App.Current.Services as its
 * data context; an unregistered type gives null.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class ReceiptSMSSentSuccessfullyControl : UserControl
    {
        public ReceiptSMSSentSuccessfullyControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ReceiptSMSSentSuccessfullyViewModel>();
        }
    }
}
