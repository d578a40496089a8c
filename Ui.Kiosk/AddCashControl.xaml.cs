/*
 * Hosts the add-cash screen, with AddCashViewModel from the app's service provider as its binding
 * source; an unregistered view model leaves it null.
 */
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AddCashControl : UserControl
    {
        public AddCashControl()
        {
            // This call is required by the designer.
            InitializeComponent();
            DataContext = App.Current.Services.GetService<AddCashViewModel>();
        }
    }
}
