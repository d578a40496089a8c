using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
	/// <summary>
	/// Interaction logic for NewAccountRegistrationControl.xaml
	/// </summary>
	public partial class NewAccountRegistrationControl : UserControl
	{
		public NewAccountRegistrationControl()
		{
			InitializeComponent();
			DataContext = App.Current.Services.GetService<NewAccountRegistrationViewModel>();
		}

		private void Loadded(object sender, RoutedEventArgs e)
		{
			WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
			{
				this.KeyboardMessage(m);
			});
		}

		private void KeyboardMessage(KeyboardWindowMessage m)
		{
			this.OpenKeyboard(m);
		}

		private void OpenKeyboard(KeyboardWindowMessage m)
		{
			TextBlock firstName = new TextBlock();

			var newTextBoxControl = FindName(m.TextBoxName) as NewTextBoxControl;
			var stackPanel = newTextBoxControl?.Content as System.Windows.Controls.Grid;
			if (stackPanel != null)
			{
				firstName = stackPanel.Children[0] as TextBlock ?? firstName;
			}

			if (m.isKeyboardOpen)
			{
				firstName.Visibility = Visibility.Visible;
				KeyBoard.Height = new GridLength(1.5, GridUnitType.Star);
			}
			else
			{
				firstName.Visibility = Visibility.Collapsed;
				KeyBoard.Height = new GridLength(0, GridUnitType.Star);
			}
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
			WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
		}
	}
}
