/*
 * Code-behind for the user account view, whose DataContext is the UserAccountViewModel taken from
 * the application's service provider.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
	/// <summary>
	/// Interaction logic for UserAccountControl.xaml
	/// </summary>
	public partial class UserAccountControl : UserControl
	{
		public UserAccountControl()
		{
			InitializeComponent();
			DataContext = App.Current.Services.GetService<UserAccountViewModel>();
		}
	}
}
