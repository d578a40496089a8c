/*
 * Shows the account log-in view; while loaded it handles KeyboardWindowMessage by setting the
 * keyboard row's height and the watermark of the text box that the message names.
 */
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using DataModel;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk;

public partial class LogInAccountControl : UserControl
{
    public int intEntry;

    public LogInAccountControl()
    {
        InitializeComponent();
        DataContext = App.Current.Services.GetService<LogInAccountViewModel>();
    }

    private void Loadded(object sender, RoutedEventArgs e)
    {
        // Registering this recipient again for the same message type would throw, so
        // UserControl_Unloaded must unregister between loads.
        WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this,
            (r, m) => { KeyboardMessage(m); });
    }

    private void KeyboardMessage(KeyboardWindowMessage m)
    {
        OpenKeyboard(m);
    }

    private void OpenKeyboard(KeyboardWindowMessage m)
    {
        var lblWatermarkTextBlock = new TextBlock();
        var control = FindName(m.TextBoxName) as NewTextBoxControl;
        // A watermark is found only when the named element is a NewTextBoxControl whose Grid
        // content has a TextBlock first; otherwise the new TextBlock takes the changes unseen.
        if (control?.Content is Grid grid && grid.Children[0] is TextBlock textBlock) lblWatermarkTextBlock = textBlock;

        if (m.isKeyboardOpen)
        {
            lblWatermarkTextBlock.Visibility = Visibility.Visible;
            // 1.5 star gives the keyboard row space relative to the other star rows; 0 star
            // collapses it.
            KeyBoard.Height = new GridLength(1.5, GridUnitType.Star);
        }
        else
        {
            lblWatermarkTextBlock.Visibility = Visibility.Collapsed;
            KeyBoard.Height = new GridLength(0, GridUnitType.Star);
        }
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
    }
}
