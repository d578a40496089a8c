/*
 * Code-behind for the user info control: its view model comes from the app's service provider, and
 * every password box change runs that view model's PasswordChangedCommand with the box as
 * parameter.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for SVCUserInfoControl.xaml
    /// </summary>
    public partial class SVCUserInfoControl : UserControl
    {
        public SVCUserInfoControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<SVCUserInfoViewModel>();
        }

        private void PbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((SVCUserInfoViewModel)DataContext).PasswordChangedCommand.Execute(sender);
        }
    }
}
