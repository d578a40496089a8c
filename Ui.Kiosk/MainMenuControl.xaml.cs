/*
 * Hosts the main menu view, using the MainMenuViewModel from the app's service provider as its
 * data context.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for MainMenuControl.xaml
    /// </summary>
    public partial class MainMenuControl : UserControl
    {
        public MainMenuControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<MainMenuViewModel>();
        }

        /// <summary>
        /// The load handler has an empty body, so loading adds nothing beyond the constructor's
        /// setup.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
