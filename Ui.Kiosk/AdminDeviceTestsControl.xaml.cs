/*
 * Loads the device-tests markup, binds it to the view model resolved from the app's services, and
 * returns the svMain scroll viewer to its top when the button is clicked.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AdminDeviceTestsControl : UserControl
    {
        public AdminDeviceTestsControl()
        {
            InitializeComponent();
            this.DataContext = App.Current.Services.GetService<AdminDeviceTestsViewModel>();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            svMain.ScrollToHome();
        }
    }
}
