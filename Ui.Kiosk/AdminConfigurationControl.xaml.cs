/*
 * Loads the configuration control's markup, binds it to the view model taken from the app's
 * service container, and lets only digits into the four-character PIN box.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
namespace Ui.Kiosk
{
    public partial class AdminConfigurationControl : UserControl
    {
        public AdminConfigurationControl()
        {
            InitializeComponent();
            this.DataContext = App.Current.Services.GetService<AdminConfigurationViewModel>();
        }

        private void PinTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // Any non-digit in the incoming text marks the event handled, which drops it: "7" is
            // accepted, "a" is rejected.
            e.Handled = regex.IsMatch(e.Text);
            AgeRestrictionPin.MaxLength = 4;
        }
    }
}
