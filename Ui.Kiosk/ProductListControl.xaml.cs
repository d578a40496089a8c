/*
 * Loads its markup and binds to the ProductListViewModel that App.Current.Services resolves, which
 * is null if the type is unregistered.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class ProductListControl : UserControl
    {
        public ProductListControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ProductListViewModel>();
        }
    }
}
