/*
 * Hosts the help view, with its DataContext set to the HelpViewModel resolved from the app's
 * service provider, or null if unregistered.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for HelpControl.xaml
    /// </summary>
    public partial class HelpControl : UserControl
    {
        public HelpControl()
        {
            this.InitializeComponent();
            this.DataContext = App.Current.Services.GetService<HelpViewModel>();
        }
    }
}
