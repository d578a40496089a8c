/*
 * Hosts product search with ProductSearchViewModel as its data context and reacts to the on-screen
 * keyboard. Each KeyboardWindowMessage grows or collapses the keyboard row, toggles the hint in
 * the search entry and tells the horizontal menu and hot buttons to hide or show. It also resets
 * the result scroll. Left and right arrow buttons page the horizontal results, and their
 * visibility is recomputed on load and on every scroll change.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for ProductSearch.xaml
    /// </summary>
    public partial class ProductSearchControl : UserControl
    {
        public ProductSearchControl()
        {
            InitializeComponent();

            this.DataContext = App.Current.Services.GetService<ProductSearchViewModel>();            
        }

        /// <summary>
        /// Running Horizontal_Scroll once here sets the arrows for the initial list before any
        /// scroll event arrives.
        /// </summary>
        public void Loadded(object sender, RoutedEventArgs e)
        {
            WeakReferenceMessenger.Default.Register<ProductSearchControl, KeyboardWindowMessage>(this, (r, m) =>
            {
                KeyboardMessage(m);
            });
            ScrollViewer.ScrollChanged += ScrollViewerRec_ScrollChanged;
            Horizontal_Scroll(ScrollViewer);
        }  

        private void KeyboardMessage(KeyboardWindowMessage m)
        {
            OpenKeyboard(m.isKeyboardOpen);
            // Each keyboard change returns the results to their start.
            ScrollViewer.ScrollToHome();

            // The direction hint shows only while nothing is typed and the list is empty.
            if (m.EntryLength > 0 || DisplayButtonList.Items.Count > 0)
            {
                DirectionText.Visibility = Visibility.Collapsed;
            }
            else
            {
                DirectionText.Visibility = Visibility.Visible;
            }
        }

        //Shows the hint TextBlock only while the virtual keyboard is open
        private void OpenKeyboard(bool isKeyboardOpen)
        {
            // If the entry's content is not a Grid, the visibility changes below go to this
            // detached block and have no visible effect.
            TextBlock textBlock = new TextBlock();
            if (ProductSearchTextEntry.Content is Grid myGrid)
            {
                textBlock = myGrid.Children[0] as TextBlock;
            }

            if (isKeyboardOpen)
            {
                textBlock.Visibility = Visibility.Visible;

                // Star sizing gives the keyboard row 1.8 shares of the grid's space while open and
                // none when closed.
                KeyBoard.Height = new GridLength(1.80, GridUnitType.Star);

                // Other views receive these messages so the menu and hot buttons make room for the
                // keyboard.
                WeakReferenceMessenger.Default.Send(new HorizontalMenuVisible { Visible = false, Notification = "HorizontalMenuVisible" });
                WeakReferenceMessenger.Default.Send(new HotButtonsVisible { Visible = false, Notification = "HotButtonsVisible" });
            }
            else
            {
                textBlock.Visibility = Visibility.Hidden;

                KeyBoard.Height = new GridLength(0, GridUnitType.Star);

                WeakReferenceMessenger.Default.Send(new HorizontalMenuVisible { Visible = true, Notification = "HorizontalMenuVisible" });
                WeakReferenceMessenger.Default.Send(new HotButtonsVisible { Visible = true, Notification = "HotButtonsVisible" });
            }       
              
        }       

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
             // Removes the registration made in Loadded, so a later load can register again
             // without the messenger rejecting it.
             WeakReferenceMessenger.Default.Unregister<KeyboardWindowMessage>(this);
        }

        //Handle buttons only when there is more than 6 filters
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // PageLeft and PageRight move by one viewport width, and the resulting ScrollChanged
            // event updates the arrows.
            ScrollViewer.PageLeft();
        }
        private void RigthButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer.PageRight();
        }

        private void ScrollViewerRec_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {        
            var scrollViewer = (ScrollViewer)sender;
            Horizontal_Scroll(scrollViewer);
        }

        /// <summary>
        /// With more than 6 items the arrows follow the offset. At 0 only the right arrow shows, at
        /// ScrollableWidth only the left one, and in between both show. With 6 or fewer items both
        /// stay hidden.
        /// </summary>
        private void Horizontal_Scroll(ScrollViewer scrollViewer)
        {
            if (DisplayButtonList.Items.Count > 6)
            {
                if (scrollViewer.HorizontalOffset == 0)
                {
                    LeftButton.Visibility = Visibility.Hidden;
                    RigthButton.Visibility = Visibility.Visible;
                }
                else if (scrollViewer.HorizontalOffset == scrollViewer.ScrollableWidth)
                {
                    LeftButton.Visibility = Visibility.Visible;
                    RigthButton.Visibility = Visibility.Hidden;
                }
                else
                {
                    LeftButton.Visibility = Visibility.Visible;
                    RigthButton.Visibility = Visibility.Visible;
                }
            }
            else
            {
                LeftButton.Visibility = Visibility.Hidden;
                RigthButton.Visibility = Visibility.Hidden;
            }
        }      
    }
}
