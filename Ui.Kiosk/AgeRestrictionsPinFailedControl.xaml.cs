/*
 * Builds its XAML and binds it to the AgeRestrictionsPinFailedViewModel from App.Current.Services,
 * which must already be set.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AgeRestrictionsPinFailedControl : UserControl
    {
        public AgeRestrictionsPinFailedControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<AgeRestrictionsPinFailedViewModel>();
        }
    }
}
