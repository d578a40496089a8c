/*
 * Loads the log-out control's markup and sets its data context to the AdminLogOutViewModel
 * resolved from the application's service container.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AdminLogOutControl : UserControl
    {
        public AdminLogOutControl()
        {
            InitializeComponent();
            // GetService yields null for an unregistered type, which would leave the control's
            // bindings without a source.
            this.DataContext = App.Current.Services.GetService<AdminLogOutViewModel>();
        }

        private void Loadded(object sender, RoutedEventArgs e)
        {
        }
    }
}
