using System.Diagnostics;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace Ui.Kiosk
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = App.Current.Services.GetService<MainViewModel>();
        }

        /// <summary>
        /// fires when the window loads so it can do it's resizing 
        /// </summary>
        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            Focus();
            // WorkArea excludes the taskbar, so the window fills only the usable screen.
            MainWindowSetup.Width = SystemParameters.WorkArea.Width;
            MainWindowSetup.Height = SystemParameters.WorkArea.Height;
        }

        /// <summary>
        /// In debug builds, turns the window into a normal, resizable window that is not topmost
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugSizing()
        {
            // The Conditional attribute drops every call in non-DEBUG builds, so kiosk sizing
            // applies there.
            WindowState = WindowState.Normal;
            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = ResizeMode.CanResize;
            Topmost = false;
        }
    }
}
