/*
 * Hosts the add-cash failure screen and binds it to AddCashFailureViewModel fetched from the app's
 * service provider; GetService gives null if it isn't registered.
 */
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AddCashFailureControl : UserControl
    {
        public AddCashFailureControl()
        {
            // This call is required by the designer.
            InitializeComponent();
            DataContext = App.Current.Services.GetService<AddCashFailureViewModel>();
        }
    }
}
