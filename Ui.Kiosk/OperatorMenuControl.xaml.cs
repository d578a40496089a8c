/*
 * Hosts the operator menu with OperatorMenuViewModel as its data context. Its buttons get brief
 * click feedback by swapping their content for 0.9 seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for OperatorMenuControl.xaml
    /// </summary>
    public partial class OperatorMenuControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Button most recently clicked, which Close restores.
        /// </summary>
        Button button;
        public OperatorMenuControl()
        {

            InitializeComponent();
            this.DataContext = App.Current.Services.GetService<OperatorMenuViewModel>();

        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
            // The storyboard has no animations and serves only as a 0.9-second timer whose
            // Completed event restores the button through Close.
            Storyboard storyboard = new Storyboard();
            storyboard.Duration = new Duration(TimeSpan.FromSeconds(0.9));
            storyboard.Completed += (o, s) =>
            {
                Close();
            };
            storyboard.Begin();
            button = sender as System.Windows.Controls.Button;
            button.Content = "📋";
        }
        private void Close()
        {             
            button.Content = "🗐";
        }
    }
}
