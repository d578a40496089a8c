/*
 * Hosts the horizontal button menu and binds it to the HorizontalButtonMenuViewModel resolved from
 * the app's service provider, or to null if unregistered.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for HorizontalButtonMenuControl.xaml
    /// </summary>
    public partial class HorizontalButtonMenuControl : UserControl
    {
        public HorizontalButtonMenuControl()
        {
            this.InitializeComponent();
         

            this.DataContext = App.Current.Services.GetService< HorizontalButtonMenuViewModel>();
        }
    }
}
