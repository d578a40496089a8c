/*
 * Builds the view and sets its DataContext to a view model resolved from the application's service
 * container.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for SVCSwipeCardControl.xaml
    /// </summary>
    public partial class SVCSwipeCardControl : UserControl
    {
        public SVCSwipeCardControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<SVCSwipeCardViewModel>();
        }
    }
}
