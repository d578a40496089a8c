/*
 * Shows the language view, bound to a LanguageViewModel from the app's services. A button click
 * makes SavedGrid visible while the sbHideAnimation storyboard plays on it, and collapses the grid
 * again when the storyboard completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for LanguageControl.xaml
    /// </summary>
    public partial class LanguageControl : UserControl
    {
        public LanguageControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<LanguageViewModel>();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Storyboard sb = Resources["sbHideAnimation"] as Storyboard;
            sb.Completed += (object o, EventArgs s) =>
            {
                Close();
            };
            sb.Begin(SavedGrid);
            SavedGrid.Visibility = Visibility.Visible;
        }

        private void Close()
        {
            SavedGrid.Visibility = Visibility.Collapsed;
        }
    }
}
