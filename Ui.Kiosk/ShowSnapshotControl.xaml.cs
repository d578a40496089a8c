/*
 * Builds the view and sets its DataContext to a view model resolved from the application's service
 * container.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// ShowSnapshotControl.xaml interaction logic
    /// </summary>
    public partial class ShowSnapshotControl : UserControl
    {
        public ShowSnapshotControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ShowSnapshotViewModel>();
        }
    }
}
