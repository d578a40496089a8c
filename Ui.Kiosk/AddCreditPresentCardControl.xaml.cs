/*
 * Hosts the present-card step of adding credit, with AddCreditPresentCardViewModel from the app's
 * service provider as binding source, or null if unregistered.
 */
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AddCreditPresentCardControl : UserControl
    {
        public AddCreditPresentCardControl()
        {
            // This call is required by the designer.
            InitializeComponent();
            DataContext = App.Current.Services.GetService<AddCreditPresentCardViewModel>();
        }
    }
}
