/*
 * Loads its markup and uses the ProductInfoViewModel from App.Current.Services for all its
 * bindings.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class ProductInfoControl : UserControl
    {
        public ProductInfoControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ProductInfoViewModel>();
        }
    }
}
