/*
 * Builds the view and binds it to the CurrentControlViewModel taken from the app's service
 * container.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    public partial class CurrenContentControl : UserControl
    {
        public CurrenContentControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<CurrentControlViewModel>();
        }
    }
}
