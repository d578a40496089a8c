/*
 * Hosts the portrait view; its only logic sets PotraitViewModel from the application's service
 * container as the data context.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for PotraitControl.xaml
    /// </summary>
    public partial class PotraitControl : System.Windows.Controls.UserControl
    {
        public PotraitControl()
        {
            InitializeComponent();
            this.DataContext = App.Current.Services.GetService<PotraitViewModel>();
            
        }
    }
}
