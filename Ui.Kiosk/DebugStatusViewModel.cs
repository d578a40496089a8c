/*
 * Builds a one-line diagnostic string whenever the session service raises its debug status event,
 * but only between ViewLoaded and ViewUnloaded, which add and remove the handler. Each event
 * samples total CPU load, reads the current activity name and the idle and session counters, and
 * asks the shopping cart whether checkout is possible.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DataModel.Repositories;
using Service.ShoppingCart;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;

namespace Ui.Kiosk
{
    public class DebugStatusViewModel : ObservableObject
    {
        private Service.Session.ISessionService sessionService;
        private IShoppingCartService shoppingCartService;
        private Service.UcbMonitor.IUcbMonitorService UCBMonitorService;
        private PerformanceCounter cpuCounter;
        private string debugStatusText;
        #region Commands
        public ICommand ViewLoadedCommand { get; private set; }
        public ICommand ViewUnloadedCommand { get; private set; }
        #endregion
        #region Data
        public string DebugStatusText
        {
            get
            {
                return debugStatusText;
            }
            set
            {
                debugStatusText = value;
                OnPropertyChanged("DebugStatusText");
            }
        }
        #endregion
        #region Constructor
        public DebugStatusViewModel(Service.Session.ISessionService sessionService, IShoppingCartService shoppingCartService)
        {
            this.sessionService = sessionService;
            this.shoppingCartService = shoppingCartService;

            ViewLoadedCommand = new RelayCommand(ViewLoaded);
            ViewUnloadedCommand = new RelayCommand(ViewUnloaded);
        }
        #endregion
        #region Methods
        private void ViewLoaded()
        {
            sessionService.DebugStatusEvent += SessionService_DebugStatusEvent;
        }
        private void ViewUnloaded()
        {
            sessionService.DebugStatusEvent -= SessionService_DebugStatusEvent;
        }
        private void SessionService_DebugStatusEvent(object sender, EventArgs e)
        {
            // A new counter is made for each event, and the previous one is disposed first so
            // counters don't pile up.
            cpuCounter?.Dispose();
            cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            // A processor-time counter's first NextValue returns 0 because the rate needs two
            // samples; the 150 ms sleep gives the second call an interval to measure, and it
            // blocks the thread raising the event.
            cpuCounter?.NextValue();
            System.Threading.Thread.Sleep(150);
            // Truncate drops the fraction, so a reading of 37.8 shows as "37%".
            var CPU = decimal.Truncate(Convert.ToDecimal(cpuCounter?.NextValue())) + "%";
            // The cast requires the injected service to be the concrete SessionService. The third
            // dot-separated part is taken, so "A.B.C.D" gives "C", and a null activity gives null.
            string ActivityName = ((Service.Session.SessionService)sessionService).CurrentActivity?.Split('.')[2];
            DebugStatusText = $"[Activity]:{ActivityName} [IdleTimeout]:{((Service.Session.SessionService)sessionService).CurrentIdleTimerCounter} [Timeout]:{((Service.Session.SessionService)sessionService).CurrentSessionCounter} [CanCheckout]:{shoppingCartService.CanCheckout()} "
                + $"[CPU]:{CPU}";
        }
        #endregion
    }
}
