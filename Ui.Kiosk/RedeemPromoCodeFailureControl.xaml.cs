/*
 * Loads its markup and then binds it to RedeemPromoCodeFailureViewModel from App.Current.Services,
 * which must be set first.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class RedeemPromoCodeFailureControl : UserControl
    {
        public RedeemPromoCodeFailureControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<RedeemPromoCodeFailureViewModel>();
        }
    }
}
