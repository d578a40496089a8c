/*
 * Hosts the ad banner view, binding it to the AdBannerViewModel resolved from the application's
 * service provider, or null if unregistered.
 */
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AdBannerControl : UserControl
    {
        public AdBannerControl()
        {
            // This call is required by the designer.
            InitializeComponent();
            DataContext = App.Current.Services.GetService<AdBannerViewModel>();
        }
    }
}
