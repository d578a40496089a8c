/*
 * Loads its markup and sets DataContext to the RedeemPromoCodeSuccessViewModel taken from
 * App.Current.Services; Services must be set first.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class RedeemPromoCodeSuccessControl : UserControl
    {
        public RedeemPromoCodeSuccessControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<RedeemPromoCodeSuccessViewModel>();
        }
    }
}
