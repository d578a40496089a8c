/*
 * Code-behind for the data usage view: its data context is the AdminDataUsageViewModel taken from
 * the app's service provider.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk.View
{
    public partial class AdminDataUsage : UserControl
    {
        public AdminDataUsage()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<Ui.Kiosk.ViewModel.AdminDataUsageViewModel>();
        }
    }
}
