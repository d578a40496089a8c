/*
 * Builds its XAML and then binds to the PendingTransactionViewModel resolved from
 * App.Current.Services, so Services must be set first.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class PendingTransactionControl : UserControl
    {
        public PendingTransactionControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<PendingTransactionViewModel>();
        }
    }
}
