using System;
using System.Windows;
using System.Windows.Media;

namespace Ui.Kiosk
{
    public partial class App : Application
    {
        /// <summary>
        /// Hides Application.Current so callers get the typed App, with its Services, without a
        /// cast.
        /// </summary>
        public static new App Current => (App)Application.Current;

        // Set by the splash screen once IocContainer has built and started every service.
        public IServiceProvider Services { get; set; }

        // Plays the kiosk's sounds; made here, on the UI thread, and used only through the dispatcher.
        public MediaPlayer MediaPlayer { get; } = new MediaPlayer();

        public void Reboot()
        {
            IocContainer.Reboot();
        }
    }
}
