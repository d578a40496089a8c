/*
 * Loads the log-in control's markup, then binds it to the AdminLogInViewModel resolved from the
 * application's service container.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
namespace Ui.Kiosk
{
    public partial class AdminLoginControl : UserControl
    {
        public AdminLoginControl()
        {
            InitializeComponent();
            this.DataContext = App.Current.Services.GetService<AdminLogInViewModel>();
        }
    }
}
