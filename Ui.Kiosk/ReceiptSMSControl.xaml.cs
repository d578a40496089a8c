/*
 * Collects a phone number for an SMS receipt, with its view model from the service container.
 * Loading subscribes to keyboard messages. Each message shows or collapses the keyboard row and
 * the placeholder in the phone field, and unloading unsubscribes. Nothing here sets the keyboard
 * state at load, so the row stays as laid out until the first message.
 */
using System.Windows;
using System.Windows.Controls;

using Microsoft.Extensions.DependencyInjection;

using CommunityToolkit.Mvvm.Messaging;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for ReceiptSMSControl.xaml
    /// </summary>
    public partial class ReceiptSMSControl : UserControl
    {
        public ReceiptSMSControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<ReceiptSMSViewModel>();
        }

        private void Loadded(object sender, RoutedEventArgs e)
        {
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
            {
                KeyboardMessage(m);
            });
        }

        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            OpenKeyboard(m.isKeyboardOpen);

        }

        private void OpenKeyboard(bool isKeyboardOpen)
        {
            // Fallback target for when the field's content is not a Grid. Changes to it have no
            // visible effect.
            TextBlock LocalPlaceholder = new TextBlock();

            if (CustomerPhoneNumber.Content is Grid grid)
            {
                LocalPlaceholder = grid.Children[0] as TextBlock;
            }

            if (isKeyboardOpen)
            {
                LocalPlaceholder.Visibility = Visibility.Visible;
                KeyBoard.Height = new GridLength(1.5, GridUnitType.Star);
            }
            else
            {
                LocalPlaceholder.Visibility = Visibility.Collapsed;
                KeyBoard.Height = new GridLength(0, GridUnitType.Star);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Lets a later load register again, since registering the same recipient twice for one
            // message type throws.
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
        }
    }
}
