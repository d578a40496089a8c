/*
 * Hosts the debug status view, with the DebugStatusViewModel from the app's service provider as
 * its data context, or null if that type is unregistered.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for DebugStatusControl.xaml
    /// </summary>
    public partial class DebugStatusControl : UserControl
    {
        public DebugStatusControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<DebugStatusViewModel>();
        }
    }
}
