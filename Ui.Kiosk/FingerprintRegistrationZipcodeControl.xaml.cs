/*
 * Zip-code step of registration, bound to FingerprintRegistrationViewModel. While loaded it
 * listens for KeyboardWindowMessage on the default weak-reference messenger, then grows or
 * collapses the KeyBoard grid row according to the message's isKeyboardOpen. Unloading removes the
 * subscription.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    public partial class FingerprintRegistrationZipcodeControl : UserControl
    {
        private bool gridStyle = Application.Current.Resources["CIRCLE_PROCESSING"]?.ToString() == "True";
        public FingerprintRegistrationZipcodeControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<FingerprintRegistrationViewModel>();
        }

        private void Loadded(object sender, RoutedEventArgs e)
        {
            // The messenger rejects a second registration of the same recipient for one message
            // type. For that reason UserControl_Unloaded must unregister before Loadded runs
            // again.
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
                // A 1.5* height gives the keyboard row 1.5 shares of the star-sized space; 0*
                // below leaves it no height.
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
