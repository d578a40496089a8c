/*
 * Shows hot buttons bound to the HotButtonsViewModel from the service provider, in a layout that
 * depends on screen shape. A horizontal scroller pages left and right with arrow buttons that
 * appear only when there is content in that direction. A second scroller, ScrollViewerRec, pages
 * up and down and has no arrow updates.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for HotButtonControl.xaml
    /// </summary>
    public partial class HotButtonControl : UserControl
    {
        public HotButtonControl()
        {
            this.InitializeComponent();
            this.DataContext = App.Current.Services.GetService<HotButtonsViewModel>();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A portrait work area, where width is less than height (for example 1080 by 1920),
            // shows the horizontal strip; landscape or square shows the vertical one.
            if (System.Windows.SystemParameters.WorkArea.Width < System.Windows.SystemParameters.WorkArea.Height)
            {
                this.VerticalHotButtons.Visibility = Visibility.Hidden;
                this.HorizontalHotButtons.Visibility = Visibility.Visible;
            }
            else
            {
                this.VerticalHotButtons.Visibility = Visibility.Visible;
                this.HorizontalHotButtons.Visibility = Visibility.Hidden;
            }
            ScrollViewer.ScrollChanged += new ScrollChangedEventHandler(ScrollViewer_ScrollChanged);
            // Sets the arrows once for the starting offset, since ScrollChanged only reports later
            // changes.
            Horizontal_Scroll(ScrollViewer);
        }

        private void Horizontal_Scroll(ScrollViewer scrollViewer)
        {
            // At the left end only the right arrow shows, at the right end only the left, and in
            // between both. If the content fits, offset and ScrollableWidth are both 0 and the
            // first branch wins, so the right arrow still shows.
            if (scrollViewer.HorizontalOffset == 0)
            {
                Left_Button.Visibility = Visibility.Collapsed;
                Right_Button.Visibility = Visibility.Visible;
            }
            else if (scrollViewer.HorizontalOffset == scrollViewer.ScrollableWidth)
            {
                Left_Button.Visibility = Visibility.Visible;
                Right_Button.Visibility = Visibility.Collapsed;
            }
            else
            {
                Left_Button.Visibility = Visibility.Visible;
                Right_Button.Visibility = Visibility.Visible;
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            Horizontal_Scroll(scrollViewer);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer.PageLeft();
        }

       private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            ScrollViewer.PageRight();
        }

    
        /// <summary>
        /// Pages the vertical ScrollViewerRec, unlike the two handlers above that page the
        /// horizontal ScrollViewer.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            ScrollViewerRec.PageUp();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            ScrollViewerRec.PageDown();
        }
    }
}
