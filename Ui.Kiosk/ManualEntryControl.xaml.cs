/*
 * Hosts the manual entry view and binds it to the ManualEntryViewModel from the app's service
 * provider, which is null if that type is unregistered.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for ManualEntryControl.xaml
    /// </summary>
    public partial class ManualEntryControl : UserControl
    {
        public ManualEntryControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ManualEntryViewModel>();
        }
    }
}
