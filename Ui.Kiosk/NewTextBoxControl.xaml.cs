/*
 * Wraps a text box and an overlay text block for use with the kiosk's on-screen keyboard. A tap on
 * the box builds a KeyboardWindowMessage from the control's dependency properties and hands it to
 * the shared KeyboardViewModel, which opens the keyboard. While the keyboard runs,
 * KeyboardWindowMessage broadcasts arrive through WeakReferenceMessenger and write the typed text
 * into TextPart. The overlay shows only on the instance whose tag matches the message, and
 * SwitchKeyboardBarVisibility messages can hide it. Both registrations are made on Loaded and
 * dropped on Unloaded, so messages reach the control only while it is in the visual tree.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public partial class NewTextBoxControl : UserControl
    {
        /// <summary>
        /// Aliases for the named XAML elements, filled in the constructor once InitializeComponent
        /// has created them.
        /// </summary>
        private TextBlock TextBlock { get; set; }
        private TextBox TextBox { get; set; }

        public NewTextBoxControl()
        {
            InitializeComponent();
            TextBlock = TextBlockCustom;
            TextBox = TextBoxCustom;
        }
        #region Propeties
        // Textbox
        public static readonly DependencyProperty TextBoxCustomTagProperty =
        DependencyProperty.Register("TextBoxCustomTag", typeof(string), typeof(NewTextBoxControl));

        /// <summary>
        /// Name of this box in keyboard messages; while it is null, taps on the box do not open the
        /// keyboard.
        /// </summary>
        public string TextBoxCustomTag
        {
            get { return (string)GetValue(TextBoxCustomTagProperty); }
            set { SetValue(TextBoxCustomTagProperty, value); }
        }

        public static readonly DependencyProperty TextBoxInputScopeProperty =
        DependencyProperty.Register("TextBoxInputScope", typeof(string), typeof(NewTextBoxControl));

        /// <summary>
        /// Compared with "Password": that value masks the echoed text and opens the keyboard with
        /// an empty entry.
        /// </summary>
        public string TextBoxInputScope
        {
            get { return (string)GetValue(TextBoxInputScopeProperty); }
            set { SetValue(TextBoxInputScopeProperty, value); }
        }

        public static readonly DependencyProperty TextBoxTextProperty =
        DependencyProperty.Register("TextBoxText", typeof(string), typeof(NewTextBoxControl));

        /// <summary>
        /// Current value, passed as the starting entry when the keyboard opens on a box that is not
        /// a password box.
        /// </summary>
        public string TextBoxText
        {
            get { return (string)GetValue(TextBoxTextProperty); }
            set { SetValue(TextBoxTextProperty, value); }
        }

        //TextBlock

        public static readonly DependencyProperty TextBlockCustomTagProperty =
        DependencyProperty.Register("TextBlockCustomTag", typeof(string), typeof(NewTextBoxControl));

        public string TextBlockCustomTag
        {
            get { return (string)GetValue(TextBlockCustomTagProperty); }
            set { SetValue(TextBlockCustomTagProperty, value); }
        }

        #endregion Propeties

        /// <summary>
        /// Mirrors the keyboard's state into TextPart. With a non-empty entry only the part before
        /// NextIndex is shown, so entry "abcd" with NextIndex 2 shows "ab". Password scopes show
        /// HideEntryForPasswords instead whenever it is set.
        /// </summary>
        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            if (m.isKeyboardOpen)
            {
                if (m.AllUserEntry != "")
                {
                    if (m.InputScope == "Password" && m.HideEntryForPasswords != null)
                    {
                        TextPart.Text = m.HideEntryForPasswords;
                    }
                    else
                    {
                        TextPart.Text = m.AllUserEntry.Substring(0, m.NextIndex);
                    }
                }
                else
                {
                    if (m.InputScope == "Password" && m.HideEntryForPasswords != null)
                    {
                        TextPart.Text = m.HideEntryForPasswords;
                    }
                    else
                    {
                        TextPart.Text = m.AllUserEntry;
                    }
                }

                // The overlay belongs to the box being edited when its Tag equals the message's
                // TextBoxName plus "1", so name "Email" matches Tag "Email1". Every other instance
                // hides its overlay.
                if (m.TextBoxName + "1" != TextBlockCustom.Tag.ToString())
                {
                    TextBlockCustom.Visibility = Visibility.Hidden;
                }
                else
                {
                    TextBlockCustom.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // A closed keyboard clears the echoed text and hides the overlay on each
                // registered instance.
                TextPart.Text = string.Empty;
                TextBlockCustom.Visibility = Visibility.Hidden;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The overlay starts hidden until a keyboard message names this control.
            TextBlockCustom.Visibility = Visibility.Hidden;

            // WeakReferenceMessenger throws if a recipient registers twice for the same message
            // type, and Loaded can fire again when the control is re-added, so any earlier
            // registration is removed first.
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
            WeakReferenceMessenger.Default.Unregister<SwitchKeyboardBarVisibility>(this);
            WeakReferenceMessenger.Default.Register<NewTextBoxControl, KeyboardWindowMessage>(this, (r, m) =>
            {
                KeyboardMessage(m);
            });
            WeakReferenceMessenger.Default.Register<NewTextBoxControl, SwitchKeyboardBarVisibility>(this, (r, m) =>
            {
                VisibleBar(m);
            });
            // Compact sizes apply only to landscape work areas with a side below 1080. A 1366x768
            // area gets 35-pixel rows, while 1920x1200 or a portrait 1080x1920 gets 55.
            if ((SystemParameters.WorkArea.Width > SystemParameters.WorkArea.Height) && (SystemParameters.WorkArea.Width < 1080 || SystemParameters.WorkArea.Height < 1080))
            {
                TextBlockCustom.Height = 35;
                TextBoxCustom.Height = 35;
                TextBlockCustom.Padding = new Thickness(6, 0, 0, 5);
                TextBlockCustom.Margin = new Thickness(0, 0, 5, 0);
            }
            else
            {
                TextBlockCustom.Height = 55;
                TextBoxCustom.Height = 55;
                TextBlockCustom.Padding = new Thickness(6, 10, 0, 5);
                TextBlockCustom.Margin = new Thickness(0, 0, 12, 0);
            }
        }

        // A tap on the box opens the keyboard on it, as a screen does for its first box (KeyboardWindowMessageForOpeningKeyboard).
        private void TextBoxCustom_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Without a tag there is no name to put in the message, so the tap is ignored.
            if (TextBoxCustomTag == null)
            {
                return;
            }
            // The message is stored on the view model rather than sent, and ViewLoadedCommand then
            // works from it. Password boxes start from an empty entry instead of TextBoxText.
            KeyboardViewModel keyboardViewModel = App.Current.Services.GetService<KeyboardViewModel>();
            keyboardViewModel.KeyboardWindowMessageForOpeningKeyboard = new KeyboardWindowMessage
            {
                TextBoxName = TextBoxCustomTag,
                InputScope = TextBoxInputScope,
                AllUserEntry = TextBoxInputScope == "Password" ? string.Empty : TextBoxText
            };
            keyboardViewModel.ViewLoadedCommand.Execute(null);
        }

        /// <summary>
        /// Only hides the overlay. A message with IsVisible true leaves it as it is, and it
        /// reappears with the next keyboard message naming this box.
        /// </summary>
        private void VisibleBar(SwitchKeyboardBarVisibility m)
        {
            if (!m.IsVisible)
            {
                TextBlockCustom.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Dropping both registrations stops messages from reaching a control that has left the
        /// tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
            WeakReferenceMessenger.Default.Unregister<SwitchKeyboardBarVisibility>(this);
        }
    }
}
