/*
 * Shows the startup splash while the dependency-injection container is built on a background
 * worker, then opens the main window. The worker builds the container and reports progress from 0
 * to 100 with an 80 ms pause per step. The handler that opens the main window and closes the
 * splash runs at 100. Service status text arrives through the messenger as ServiceMessage and is
 * written to the splash on the dispatcher.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Ui.Kiosk
{

    /// <summary>
    /// Message that carries one line of service startup status to the splash screen.
    /// </summary>
    public class ServiceMessage
    {
        public string Notification { get; set; }
    }

    public partial class SplashScreenWpf 
    {
        public SplashScreenWpf()
        {
            InitializeComponent();
           
            // The constructor calls this class's Show, which hides Window.Show and starts the
            // startup work.
            Show();


        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WeakReferenceMessenger.Default.Register<ServiceMessage>(this, (r, m) => ServiceMessage(m));
        }

        private void ServiceMessage(ServiceMessage m)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ServicesText.Text = m.Notification;
            });
        }

        public new void Show()
        {

            // Progress reporting has to be enabled, otherwise ReportProgress in DoWork throws.
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgreeChanged;
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // If building the container throws, DoWork ends before reporting progress, so the
                // error text stays on the splash and the main window is never opened.
                if (e.Error != null)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error(e.Error, "The services could not be started");
                    ServicesText.Text = e.Error.Message;
                }
            };
            worker.RunWorkerAsync();

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            Version.Text = string.Format("Build: {0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);

        }
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {

            ((App)System.Windows.Application.Current).Services = IocContainer.ConfigureServices();

            // Gives 101 steps of 80 ms each, so the splash stays up for about 8 seconds after the
            // container is built.
            for (int i = 0; i <= 100; i++)
            {
                (sender as BackgroundWorker).ReportProgress(i);
                Thread.Sleep(80);
            }
        }
        void worker_ProgreeChanged(object sender, ProgressChangedEventArgs e)
        {

            progressBar.Value = e.ProgressPercentage;
            if (progressBar.Value == 100)
            {
                // The main window is created before the splash closes and shown right after, so
                // the application keeps an open window throughout.
                var mainWindow = new MainWindow();
                Close();
                mainWindow.Show();

            }

        }

    }
}
