/*
 * Code-behind for the new-account registration view, which takes its view model from the
 * application's service provider and shows or hides the on-screen keyboard row when a
 * KeyboardWindowMessage arrives. Loadded subscribes this control to those messages on the
 * weak-reference messenger, and UserControl_Unloaded removes the subscription.
 */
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
			// Fallback target: if the named NewTextBoxControl or its Grid is missing, the
			// visibility change lands on this detached block rather than failing on null.
			TextBlock watermarkTextBlock = new TextBlock();

			var newTextBoxControl = FindName(m.TextBoxName) as NewTextBoxControl;
			var grid = newTextBoxControl?.Content as System.Windows.Controls.Grid;
			if (grid != null)
			{
				watermarkTextBlock = grid.Children[0] as TextBlock ?? watermarkTextBlock;
			}

			// Open gives the keyboard row 1.5 star of height; closed sets it to 0 star, hiding it.
			if (m.isKeyboardOpen)
			{
				watermarkTextBlock.Visibility = Visibility.Visible;
				KeyBoard.Height = new GridLength(1.5, GridUnitType.Star);
			}
			else
			{
				watermarkTextBlock.Visibility = Visibility.Collapsed;
				KeyBoard.Height = new GridLength(0, GridUnitType.Star);
			}
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
			WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
		}
	}
}
