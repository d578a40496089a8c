/*
 * Hosts the advertisement details view and binds it to the AdvertisementDetailsViewModel taken
 * from the app's service provider, leaving DataContext null if that type isn't registered.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for AdvertisementDetailsControl.xaml
    /// </summary>
    public partial class AdvertisementDetailsControl : UserControl
    {
        public AdvertisementDetailsControl()
        {
            this.InitializeComponent();
            this.DataContext = App.Current.Services.GetService<AdvertisementDetailsViewModel>();
        }

    }
}
