/*
 * Hosts the age restrictions view with AgeRestrictionsViewModel from the app's service provider as
 * its binding source, null if unregistered.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace Ui.Kiosk;

public partial class AgeRestrictionsControl : UserControl
{
    public AgeRestrictionsControl()
    {
        InitializeComponent();
        DataContext = App.Current.Services.GetService<AgeRestrictionsViewModel>();
    }
}
