/*
 * Loads the admin main-menu markup and makes the AdminMainMenuViewModel from the application's
 * service container its data context.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AdminMainMenuControl : UserControl
    {
        public AdminMainMenuControl()
        {
            InitializeComponent();
            this.DataContext = App.Current.Services.GetService<AdminMainMenuViewModel>();

        }
    }
}
