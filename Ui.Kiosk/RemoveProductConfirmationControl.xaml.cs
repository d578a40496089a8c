/*
 * Gives this view its DataContext by resolving the view model from the application's service
 * container when the control is constructed.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// RemoveProductConfirmationControl.xaml 的互動邏輯
    /// </summary>
    public partial class RemoveProductConfirmationControl : UserControl
    {
        public RemoveProductConfirmationControl()
        {
            InitializeComponent();
            // GetService yields null if the view model is not registered, which leaves the view
            // unbound.
            DataContext = App.Current.Services.GetService<RemoveProductConfirmationViewModel>();
        }
    }
}
