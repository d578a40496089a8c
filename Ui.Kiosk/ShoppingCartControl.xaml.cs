/*
 * Builds the view and sets its DataContext to a view model resolved from the service container.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// ShoppingCartControl.xaml 的互動邏輯
    /// </summary>
    public partial class ShoppingCartControl : UserControl
    {
        public ShoppingCartControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ShoppingCartViewModel>();
        }
    }
}
