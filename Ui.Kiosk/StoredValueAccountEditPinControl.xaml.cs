/*
 * Hosts the stored-value PIN edit view, bound to a StoredValueAccountEditPINViewModel from the
 * app's services, and resizes its keyboard area in response to KeyboardWindowMessage. The
 * subscription made in Loadded is removed in UserControl_Unloaded. In between, each message runs
 * through KeyboardMessage into OpenKeyboard, which toggles the first TextBlock inside the named
 * text box and the KeyBoard height together.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Drawing.Imaging;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for StoredValueAccountEditPinControl.xaml
    /// </summary>
    public partial class StoredValueAccountEditPinControl : UserControl
    {
        public StoredValueAccountEditPinControl()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<StoredValueAccountEditPINViewModel>();
        }

        private void Loadded(object sender, RoutedEventArgs e)
        {
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) => KeyboardMessage(m));
        }

        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            OpenKeyboard(m);
        }

        private void OpenKeyboard(KeyboardWindowMessage m)
        {
            TextBlock tbControl = new TextBlock();

            NewTextBoxControl control = FindName(m.TextBoxName) as NewTextBoxControl;

            if (control?.Content is Grid grid && grid.Children[0] is TextBlock textBlock)
            {
                tbControl = textBlock;
            }

            if (m.isKeyboardOpen)
            {
                tbControl.Visibility = Visibility.Visible;
                // Star sizing makes 1.5 a share of the space, not pixels: beside one other 1* row
                // the keyboard would take 1.5 of 2.5, or 60%. The 0* height on close gives it
                // none.
                KeyBoard.Height = new GridLength(1.5, GridUnitType.Star);
            }
            else
            {
                tbControl.Visibility = Visibility.Collapsed;
                KeyBoard.Height = new GridLength(0, GridUnitType.Star);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
        }
    }
}
