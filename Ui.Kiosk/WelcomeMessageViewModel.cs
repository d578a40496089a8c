/*
 * Lays out a welcome header from WelcomeSectionMessage broadcasts, which it receives only between
 * the view's loaded and unloaded commands. Each message replaces both header texts. Whether the
 * bottom text is empty then decides the row sizes and margin: either a two-line header, or a
 * single taller top line with the bottom row collapsed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class WelcomeMessageViewModel : ObservableObject
    {
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        private string headerOnTheTop;

        public string HeaderOnTheTop
        {
            get { return headerOnTheTop; }
            set { headerOnTheTop = value; OnPropertyChanged("HeaderOnTheTop"); }
        }
        private string headerOnTheBottom;
        public string HeaderOnTheBottom
        {
            get { return headerOnTheBottom; }
            set { headerOnTheBottom = value; OnPropertyChanged("HeaderOnTheBottom"); }
        }

        private GridLength welcomeHeaderRow;
        public GridLength WelcomeHeaderRow
        {
            get { return welcomeHeaderRow; }
            set { welcomeHeaderRow = value; OnPropertyChanged("WelcomeHeaderRow"); }
        }
        private GridLength welcomeHeaderBottomRow;
        public GridLength WelcomeHeaderBottomRow
        {
            get { return welcomeHeaderBottomRow; }
            set { welcomeHeaderBottomRow = value; OnPropertyChanged("WelcomeHeaderBottomRow"); }
        }

        /// <summary>
        /// Writing this public field directly raises no change notification; assign through
        /// GridMargin so the view updates.
        /// </summary>
        public Thickness gridMargin;
        public Thickness GridMargin
        {
            get { return gridMargin; }
            set { gridMargin = value; OnPropertyChanged("GridMargin"); }
        }

        public WelcomeMessageViewModel()
        {
            ViewLoadedCommand = new RelayCommand(Loaded);
            ViewUnloadedCommand = new RelayCommand(Unloaded);
        }
        private void Loaded()
        {
            // Registered on load and removed on unload, so loads and unloads must alternate; a
            // second registration for the same recipient makes the messenger throw.
            WeakReferenceMessenger.Default.Register<WelcomeSectionMessage>(this, (r, m) => { WelcomeSectionMessage(m); });
        }
        private void WelcomeSectionMessage(WelcomeSectionMessage m)
        {
            // Texts are copied before the layout choice, so a message with an empty bottom line
            // also clears any earlier bottom text.
            HeaderOnTheBottom = m.HeaderOnTheBottom;
            HeaderOnTheTop = m.HeaderOnTheTop;
            if (!string.IsNullOrEmpty(m.HeaderOnTheBottom))
            {                
                // With both rows present, the top takes 1 of 1.7 star units, about 59%, and the
                // bottom takes the rest.
                WelcomeHeaderRow = new GridLength(1, GridUnitType.Star);
                WelcomeHeaderBottomRow = new GridLength(.7, GridUnitType.Star);
                GridMargin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                // With no bottom text, the bottom row is 0* and collapses. The top row grows to
                // 1.5*, and 18 above and 20 below pad the single line.
                WelcomeHeaderRow = new GridLength(1.5, GridUnitType.Star);
                WelcomeHeaderBottomRow = new GridLength(0, GridUnitType.Star);
                GridMargin = new Thickness(0, 18, 0, 20);
            }

        }

        private void Unloaded()
        {
            WeakReferenceMessenger.Default.Unregister<WelcomeSectionMessage>(this);
        }
    }
}
