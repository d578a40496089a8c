/*
 * Code-behind for the account failure view, whose DataContext is the UserAccountFailureViewModel
 * taken from the application's service provider.
 */
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
	/// <summary>
	/// Interaction logic for UserAccountFailControl.xaml
	/// </summary>
	public partial class UserAccountFailControl : UserControl
	{
		public UserAccountFailControl()
		{
			InitializeComponent();
			DataContext = App.Current.Services.GetService<UserAccountFailureViewModel>();
		}
	}
}
