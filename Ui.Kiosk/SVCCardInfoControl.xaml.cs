/*
 * Binds a view model from the service container and shows or hides an on-screen keyboard row in
 * response to messenger messages. The control registers for keyboard messages when it loads and
 * unregisters when it unloads. Each message resizes the row and, if the named text box exists,
 * moves its caret.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for SVCCardInfoControl.xaml
    /// </summary>
    public partial class SVCCardInfoControl : UserControl
    {
        public SVCCardInfoControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<SVCCardInfoViewModel>();
        }

        private void OpenKeyboard(bool isKeyboardOpen)
        {
            // A height of 1.5 star shares space with the other star rows, while 0 star collapses
            // the row.
            if (isKeyboardOpen)
                KeyBoard.Height = new GridLength(1.5, GridUnitType.Star);
            else
                KeyBoard.Height = new GridLength(0, GridUnitType.Star);
        }
        private void Loadded(object sender, RoutedEventArgs e)
        {
            // The keyboard starts hidden each time the control loads.
            OpenKeyboard(false);
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
            {
                KeyboardMessage(m);
            });
        }
        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            OpenKeyboard(m.isKeyboardOpen);
            // FindName returns null when no element has that name. An element that is not a
            // TextBox makes the cast throw.
            var tb = (TextBox)this.FindName(m.TextBoxName);
            if (tb!=null)
            {
                // The caret move is queued on the dispatcher rather than set immediately.
                tb.Dispatcher.BeginInvoke(new Action(() =>
                {
                    tb.CaretIndex = m.NextIndex;
                }));
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
        }

    }
}
