/*
 * Loads the test-report sending control's markup, then uses the AdminSendTestsReportViewModel from
 * the application's service container as its data context.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AdminSendTestsReportControl : UserControl
    {
        public AdminSendTestsReportControl()
        {
            InitializeComponent();
            this.DataContext = App.Current.Services.GetService<AdminSendTestsReportViewModel>();
        }
    }
}
