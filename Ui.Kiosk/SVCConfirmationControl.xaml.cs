/*
 * Builds the view and sets its DataContext to a view model resolved from the application's service
 * container.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for SVCConfirmationControl.xaml
    /// </summary>
    public partial class SVCConfirmationControl : UserControl
    {
        public SVCConfirmationControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<SVCConfirmationViewModel>();
        }
    }
}
