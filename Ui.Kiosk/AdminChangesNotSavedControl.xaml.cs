/*
 * Hosts the admin "changes not saved" view, binding it to AdminChangesNotSavedViewModel from the
 * app's service provider, or null when that type is unregistered.
 */
using DataModel;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class AdminChangesNotSavedControl : UserControl
    {
        public AdminChangesNotSavedControl()
        {
            // This call is required by the designer.
            InitializeComponent();
            DataContext = App.Current.Services.GetService<AdminChangesNotSavedViewModel>();
        }
  
    }
}
