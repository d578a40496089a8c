/*
 * Builds the view and sets its DataContext to a view model resolved from the application's service
 * container.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// RestartConfirmationControl.xaml interaction logic
    /// </summary>
    public partial class RestartConfirmationControl : UserControl
    {
        public RestartConfirmationControl()
        {
            InitializeComponent();
            // A null result, meaning the view model is unregistered, leaves the bindings without a
            // source.
            this.DataContext = App.Current.Services.GetService<RestartConfirmationViewModel>();
        }
    }
}
