/*
 * Hosts the add-credit screen, binding it to AddCreditViewModel resolved from the app's service
 * provider, which gives null when that type isn't registered.
 */
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AddCreditControl : UserControl
    {
        public AddCreditControl()
        {
            // This call is required by the designer.
            InitializeComponent();
            DataContext = App.Current.Services.GetService<AddCreditViewModel>();
        }
    }
}
