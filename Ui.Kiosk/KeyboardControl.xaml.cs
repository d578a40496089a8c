/*
 * Drives the letter case of an on-screen keyboard bound to the KeyboardViewModel. Keys are
 * gathered from InnerGrid, and only keys whose content is one character are changed. A tap on the
 * shift button flips each letter key's case, while holding it for about three seconds starts a
 * one-second timer countdown that sets caps lock. KeyboardWindowMessage messages, received only
 * between Loaded and Unloaded, set case after each letter, when the keyboard closes, or for an
 * initial capital. The timer fires on a pool thread, so case changes go through the Dispatcher.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for KeyboardControl.xaml
    /// </summary>
    public partial class KeyboardControl : UserControl
    {
        /// <summary>
        /// Seconds left before a held shift button turns on caps lock; Timer_Elapsed counts it
        /// down.
        /// </summary>
        public int Timeinterval { get => timeinterval;  set => timeinterval = value; }

        private int timeinterval;
        private System.Timers.Timer timer;
        /// <summary>
        /// Caps lock state: when true, letters stay upper case after each typed letter instead of
        /// dropping back to lower case.
        /// </summary>
        private bool KeepUppercase;

        System.Text.RegularExpressions.Regex upperCaseRegex = new System.Text.RegularExpressions.Regex("[A-Z]");
        System.Text.RegularExpressions.Regex lowerCaseRegex = new System.Text.RegularExpressions.Regex("[a-z]");
        /// <summary>
        /// Matches if any ASCII letter appears in the entry, so a multi-character entry counts as a
        /// letter if it contains one.
        /// </summary>
        System.Text.RegularExpressions.Regex letterEntry = new System.Text.RegularExpressions.Regex("[a-zA-Z]");

        private List<Button> BtnList;
        public KeyboardControl()
        {
            this.InitializeComponent();

            this.DataContext = App.Current.Services.GetService<KeyboardViewModel>();

            // Ticks every 1000 ms and repeats until stopped, each tick taking one from
            // timeinterval.
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += Timer_Elapsed;

            this.Timeinterval = 2;
            this.KeepUppercase = false;
            GetAllButtons();
        }

        private void Unloadded(object sender, System.Windows.RoutedEventArgs e)
        {
            WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
        }

        private void Loadded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handler only runs while the control is loaded, and Unloadded removes it so the
            // messenger keeps no handler for an unloaded control.
            WeakReferenceMessenger.Default.Register<KeyboardWindowMessage>(this, (r, m) =>
            {
                KeyboardMessage(m);
            });
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a pool thread; after TouchDown sets 3, ticks give 2, 1, 0, and at 0, about
            // three seconds into the hold, caps lock turns on.
            this.timeinterval--;
            if (this.timeinterval == 0)
            {
                timer.Stop();
                this.KeepUppercase = true;
                MakeUpperCase();
            }
        }

        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            if (this.BtnList == null)
            {
                GetAllButtons();
            }
            // After a typed letter, caps lock keeps keys upper case and otherwise they return to
            // lower case, so one shift tap covers one letter.
            if (!string.IsNullOrEmpty(m.LetterEntry) && this.letterEntry.Match(m.LetterEntry).Success)
            {
                if (this.KeepUppercase)
                {
                    this.MakeUpperCase();
                }
                else if (!this.KeepUppercase)
                {
                    this.MakeLowerCase();
                }
            }
            // These checks run after the letter check and override it: closing the keyboard forces
            // lower case and clears caps lock, then an initial-capital request forces upper case
            // without setting caps lock.
            if (!m.isKeyboardOpen)
            {
                this.MakeLowerCase();
            }

            if (m.MakeInitialCapital)
            {
                this.MakeUpperCase();
            }
        }
        private void GetAllButtons()
        {
            List<Button> btnList = new List<Button>();
            foreach (var ctrlObj in this.InnerGrid.Children)
            {
                // Children that aren't buttons become null entries through the as cast, which is
                // why every loop over BtnList checks for null.
                Button btn = ctrlObj as Button;
                btnList.Add(btn);
            }
            this.BtnList = btnList;
        }

        private void UpperCaseButton_TouchDown(object sender, EventArgs e)
        {
            // Restarts the hold countdown at three seconds; releasing early stops the timer, and
            // the next touch resets the count.
            this.timeinterval = 3;
            timer.Start();
            UpperCaseButton.Background = new SolidColorBrush(Colors.LightGray);
            UpperCaseButton2.Background = new SolidColorBrush(Colors.LightGray);

            if (sender is Button)
            {
                foreach (var item in BtnList)
                {
                    if (item != null)
                    {
                        // Only single-character keys are toggled; digits and symbols match neither
                        // regex and keep their content, so only letters flip.
                        if (item.Content?.ToString().Length == 1)
                        {
                            // An upper-case letter goes to lower case with a black shift button
                            // and clears caps lock; a lower-case letter goes upper with a gray
                            // shift button. The shift look ends as set by the last letter key
                            // processed.
                            if (this.upperCaseRegex.Match(item.Content.ToString()).Success)
                            {
                                UpperCaseButton.Background = new SolidColorBrush(Colors.Black);
                                UpperCaseButton2.Background = new SolidColorBrush(Colors.Black);

                                UpperCaseButton.Foreground = new SolidColorBrush(Colors.White);
                                UpperCaseButton2.Foreground = new SolidColorBrush(Colors.White);


                                this.KeepUppercase = false;
                                UpperCaseButton.Content = "🠭";
                                UpperCaseButton2.Content = "🠭";
                                item.Content = item.Content.ToString().ToLower();
                            }
                            else if (this.lowerCaseRegex.Match(item.Content.ToString()).Success)
                            {
                                UpperCaseButton.Background = new SolidColorBrush(Colors.Gray);
                                UpperCaseButton2.Background = new SolidColorBrush(Colors.Gray);

                                UpperCaseButton.Foreground = new SolidColorBrush(Colors.Black);
                                UpperCaseButton2.Foreground = new SolidColorBrush(Colors.Black);
                            
                                item.Content = item.Content.ToString().ToUpper();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releasing before the countdown reaches 0 stops it, so caps lock is not set.
        /// </summary>
        private void UpperCaseButton_TouchLeave(object sender, EventArgs e)
        {
            timer.Stop();
        }

        private void MakeUpperCase()
        {

            foreach (Button btn in this.BtnList)
            {
                if (btn != null)
                {                    
                    // Needed because this runs from Timer_Elapsed on a pool thread as well as from
                    // UI events, and button contents can only change on the UI thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (btn.Content?.ToString().Length == 1)
                        {
                            btn.Content = btn.Content.ToString().ToUpper();
                            

                            // The caps-lock symbol and gray background appear only when caps lock
                            // is on; a message asking for an initial capital upper-cases keys
                            // without them.
                            if (this.KeepUppercase)
                            {
                                this.UpperCaseButton.Content = "⇪";
                                UpperCaseButton2.Content = "⇪";

                                this.UpperCaseButton.Background = new SolidColorBrush(Colors.Gray);
                                UpperCaseButton2.Background = new SolidColorBrush(Colors.Gray);
                            }


                        }
                    });
                }
            }
        }
        private void MakeLowerCase()
        {
            
            // Runs the whole loop in one Dispatcher call, so a caller off the UI thread can use it
            // too.
            this.Dispatcher.Invoke(() =>
            {
                foreach (var item in this.BtnList)
                {
                    if (item != null)
                    {
                        if (item.Content?.ToString().Length == 1)
                        {
                            item.Content = item.Content.ToString().ToLower();

                            this.UpperCaseButton.Background = new SolidColorBrush(Colors.Black);
                            UpperCaseButton2.Background = new SolidColorBrush(Colors.Black);

                            this.UpperCaseButton.Foreground = new SolidColorBrush(Colors.White);
                            UpperCaseButton2.Foreground = new SolidColorBrush(Colors.White);

                            this.UpperCaseButton.Content = "🠭";
                            UpperCaseButton2.Content = "🠭";

                            // Clearing caps lock and resetting the shift look happen only when at
                            // least one single-character key exists.
                            this.KeepUppercase = false;
                        }
                    }
                }

            });
        }
    }
}
