/*
 * Loads the cash checkout control's markup and binds it to the CashCheckoutViewModel supplied by
 * the application's service container.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class CashCheckoutControl : UserControl
    {
        public CashCheckoutControl()
        {
            InitializeComponent();
            this.DataContext = App.Current.Services.GetService<CashCheckoutViewModel>();
        }
    }
}
