/*
 * Hosts the landscape view and sets its DataContext to the LandscapeViewModel resolved from the
 * app's service provider, which is null if the type isn't registered.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for LandscapeControl.xaml
    /// </summary>
    public partial class LandscapeControl : UserControl
    {
        public LandscapeControl()
        {
            this.InitializeComponent();
       

            this.DataContext = App.Current.Services.GetService<LandscapeViewModel>();
        }
    }
}
