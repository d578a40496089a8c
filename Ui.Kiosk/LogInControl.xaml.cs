/*
 * Loads its XAML and takes LogInViewModel from App.Current.Services as its data context.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class LogInControl : UserControl
    {
        public LogInControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<LogInViewModel>();
        }
    }
}
