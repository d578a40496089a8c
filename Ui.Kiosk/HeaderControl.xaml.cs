/*
 * Hosts the header view, with its DataContext set to the HeaderViewModel resolved from the app's
 * service provider, or null if unregistered.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for HeaderControl.xaml
    /// </summary>
    public partial class HeaderControl : UserControl
    {
        public HeaderControl()
        {
            this.InitializeComponent();

            this.DataContext = App.Current.Services.GetService<HeaderViewModel>();
        }
    }
}
