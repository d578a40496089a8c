/*
 * Code-behind for the welcome message view, whose DataContext is the WelcomeMessageViewModel taken
 * from the application's service provider.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
	/// <summary>
	/// Interaction logic for WelcomeMessageControl.xaml
	/// </summary>
	public partial class WelcomeMessageControl : UserControl
	{
		public WelcomeMessageControl()
		{
			InitializeComponent();
			DataContext = App.Current.Services.GetService<WelcomeMessageViewModel>();
		}
	}
}
