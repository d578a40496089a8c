/*
 * Promo code entry screen, with its view model from the service container. While it is loaded,
 * keyboard messages switch the keyboard row between 1.5 star and 0 star, with no placeholder
 * handling.
 */
using System.Windows;
using System.Windows.Controls;


using Microsoft.Extensions.DependencyInjection;

using CommunityToolkit.Mvvm.Messaging;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for RedeemPromoCodeControl.xaml
    /// </summary>
    public partial class RedeemPromoCodeControl : UserControl
    {
        public RedeemPromoCodeControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<RedeemPromoCodeViewModel>();
        }

        private void Loadded(object sender, RoutedEventArgs e)
        {
            // Registered on each load and removed on unload. Registering this recipient again
            // without an unload in between would throw.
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
            if (isKeyboardOpen)
            {
                // A 0 star height collapses the row, and 1.5 star gives it one and a half shares
                // of the star-sized space.
                KeyBoard.Height = new GridLength(1.5, GridUnitType.Star);
            }
            else
            {
                KeyBoard.Height = new GridLength(0, GridUnitType.Star);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
        }
    }
}
