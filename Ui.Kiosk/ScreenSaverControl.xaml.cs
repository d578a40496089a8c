/*
 * Binds a view model from the service container, then on load passes it the work-area size and
 * takes keyboard focus.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// ScreenSaverControl.xaml 的互動邏輯
    /// </summary>
    public partial class ScreenSaverControl : UserControl
    {
        public ScreenSaverControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ScreenSaverViewModel>();
        }

        private void ScreenSaverLoaded(object sender, RoutedEventArgs e)
        {
            // This is the same instance as the DataContext only if the container hands out one
            // shared instance.
            var vm = App.Current.Services.GetService<ScreenSaverViewModel>();
            // The work area is the screen minus the taskbar.
            vm.ActualHeight = SystemParameters.WorkArea.Height;
            vm.ActualWidth = SystemParameters.WorkArea.Width;
            // Focus() succeeds only on a focusable element.
            Focusable = true;
            Focus();
        }
    }
}
