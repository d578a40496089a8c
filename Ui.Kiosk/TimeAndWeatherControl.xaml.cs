/*
 * Creates the view and binds it to a view model resolved from the application's service container.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// TimeAndWeatherControl.xaml 的互動邏輯
    /// </summary>
    public partial class TimeAndWeatherControl : UserControl
    {
        public TimeAndWeatherControl()
        {
            InitializeComponent();
            // If the view model is not registered, the result is null and the bindings have no
            // source.
            DataContext = App.Current.Services.GetService<TimeAndWeatherViewModel>();
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void AddPresetButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
