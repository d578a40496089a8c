/*
 * Decides which registered activity holds the focus, moves the focus when activities complete, and
 * counts down two timeouts on a timer thread. AddActivity registers activities and subscribes
 * Complete to their Completed event. Start reads the timeouts, returns to Idle and starts the
 * timer, which calls Tick each period. focusLock guards the activity list, history and every focus
 * change; counterLock guards the two counters and the counting flag. Tick counts the session
 * counter while a timed activity is focused and the idle counter otherwise, and returns to Idle
 * when one reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using Service.Configuration;
using Service.Configuration.Enums;

namespace Service.Session
{
    /// <summary>
    /// Keeps the activities of the kiosk: one of them is focused (has the devices) at a time. When the focused activity
    /// completes, focus returns to the latest unfinished one, else to Idle. A timed activity left alone times out to Idle.
    /// </summary>
    public class SessionService : ISessionService
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IConfigurationService configurationService;
        /// <summary>
        /// Every registered activity in the order added; GetActivity returns the first one of the
        /// requested type, so a later one matching the same type is not returned for it.
        /// </summary>
        private readonly List<ISessionActivity> activities = new List<ISessionActivity>();
        /// <summary>
        /// Activities that have had the focus, most recent last, each at most once; its last entry
        /// is where focus goes when the focused activity completes.
        /// </summary>
        private readonly List<ISessionActivity> history = new List<ISessionActivity>();
        private readonly object focusLock = new object();
        private readonly object counterLock = new object();

        /// <summary>
        /// Fires Tick on a thread-pool thread every tick milliseconds once Start has run.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// The focused activity, or null when none has it; volatile because Tick and the idle check
        /// read it without focusLock.
        /// </summary>
        private volatile ISessionActivity current;
        /// <summary>
        /// Reload values of the two counters, counted in ticks; with the default 1000 ms tick the
        /// defaults 90 and 120 are seconds.
        /// </summary>
        private int sessionTimeout;
        private int idleTimeout;
        /// <summary>
        /// Whether Tick counts down at all; ResetCounters sets it unless stopped, and Stop clears
        /// it.
        /// </summary>
        private bool counting;
        private volatile bool stopped;   // ended by Stop: nothing has the focus until something focuses again

        public event EventHandler ServiceStarted;
        public event EventHandler SessionTimeout;
        public event EventHandler<string> SessionActivityDetected;
        public event EventHandler SessionIdleTimeout;
        public event EventHandler DebugStatusEvent;
        public event EventHandler<SessionAlertEventArgs> ActivityAlertRaised;

        public IIdleActivity IdleActivity { get; set; }
        /// <summary>
        /// When set, every Tick raises DebugStatusEvent, counting or not.
        /// </summary>
        public bool isDebugMode { get; set; }
        public string CurrentActivity => current?.GetType().FullName;
        public int CurrentSessionCounter { get; private set; }
        public int CurrentIdleTimerCounter { get; private set; }

        public SessionService(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
        }

        /// <summary>
        /// Adding the same activity twice lists it twice and subscribes Complete twice, so each of
        /// its Completed events runs Complete twice.
        /// </summary>
        public void AddActivity(ISessionActivity activity)
        {
            lock (focusLock)
            {
                activities.Add(activity);
            }
            activity.Completed += Complete;
        }

        /// <summary>
        /// The timeouts are read before ResetActivities, so the ResetCounters it reaches through
        /// FocusActivity loads the configured values rather than zeros.
        /// </summary>
        public void Start()
        {
            sessionTimeout = configurationService.GetValue(SettingNames.SESSION_TIMEOUTSECONDS, 90);
            idleTimeout = configurationService.GetValue(SettingNames.SESSION_IDLETIMEOUTSECONDS, 120);
            int tick = configurationService.GetValue(SettingNames.SESSION_TICKMILLISECONDS, 1000);

            lock (focusLock)
            {
                // After Stop, Start leaves nothing focused and the counters still, until something
                // takes the focus.
                if (!stopped)
                {
                    ResetActivities();
                }
            }
            // The first Tick comes one tick period after this line, with the counters already set
            // above.
            timer = new Timer(Tick, null, tick, tick);

            logger.Info($"SessionService Start - session timeout {sessionTimeout}, idle timeout {idleTimeout} ({tick} ms ticks)");
            ServiceStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ends the session with no activity focused, and stops the counters, until something focuses again.
        /// </summary>
        public void Stop()
        {
            logger.Info("SessionService Stop");
            lock (focusLock)
            {
                stopped = true;
                EndActivities();
            }
            // With current null and counting on, Tick would run the idle counter down; clearing
            // counting holds both counters until a focus change.
            lock (counterLock)
            {
                counting = false;
            }
        }

        /// <summary>
        /// Returns default(T) when no registered activity is a T; with focus set, the returned
        /// activity is the focused one when this returns.
        /// </summary>
        public T GetActivity<T>(bool focus = false) where T : ISessionActivity
        {
            lock (focusLock)
            {
                T activity = activities.OfType<T>().FirstOrDefault();
                if (focus && activity != null)
                {
                    FocusActivity(activity);
                }
                return activity;
            }
        }

        /// <summary>
        /// Completes an activity; also the handler of every activity's Completed event.
        /// Only when it is the focused one does focus move: to the latest unfinished activity, else to Idle.
        /// </summary>
        public void Complete(object sender, EventArgs e = null)
        {
            // A sender that is not an activity, null included, is ignored.
            ISessionActivity activity = sender as ISessionActivity;
            if (activity == null)
            {
                return;
            }

            lock (focusLock)
            {
                if (activity == current)
                {
                    logger.Info($"SessionService Complete - {activity.GetType().Name} (focused)");
                    // Unfocus, Complete, then clearing current: FocusActivity then sees no current
                    // and does not unfocus this activity a second time.
                    Run(activity.Unfocus, activity, "Unfocus");
                    Run(activity.Complete, activity, "Complete");
                    current = null;
                    history.Remove(activity);
                    // Drops activities that finished while out of focus, so focus never returns to
                    // one; e.g. with history A, B, C, C focused and B completed, focus goes to A.
                    history.RemoveAll(a => a.IsCompleted);
                    // With history empty Idle gets the focus; if IdleActivity is null,
                    // FocusActivity does nothing and nothing stays focused.
                    FocusActivity(history.LastOrDefault() ?? IdleActivity);
                }
                else
                {
                    logger.Info($"SessionService Complete - {activity.GetType().Name}");
                    Run(activity.Complete, activity, "Complete");
                    // Completing an unfocused activity touches neither the focus nor the counters.
                    history.Remove(activity);
                }
            }
        }

        /// <summary>
        /// Also called from Tick on the timer thread. Because EndActivities clears current first,
        /// an already focused Idle is unfocused and, if unfinished, completed, then focused again
        /// with fresh counters.
        /// </summary>
        public void ResetActivities()
        {
            lock (focusLock)
            {
                logger.Info("SessionService ResetActivities - returning to Idle");
                EndActivities();
                FocusActivity(IdleActivity);
            }
        }

        // Called holding focusLock: the focused activity loses the focus and every unfinished one completes.
        private void EndActivities()
        {
            if (current != null)
            {
                Run(current.Unfocus, current, "Unfocus");
                current = null;
            }
            // Goes over every registered activity, not just history, so activities that never had
            // the focus are completed too.
            foreach (ISessionActivity activity in activities.Where(a => !a.IsCompleted))
            {
                Run(activity.Complete, activity, "Complete");
            }
            history.Clear();
        }

        /// <summary>
        /// Resets the counters and passes the message on, unchanged and on the caller's thread.
        /// </summary>
        public void ActivityDetected(object sender, string message)
        {
            // ResetCounters sets counting to not stopped, so after Stop this reloads the counters
            // but leaves them still.
            ResetCounters();
            SessionActivityDetected?.Invoke(sender, message);
        }

        public void ActivityAlert(string subject, string message)
        {
            // Logs a warning, then raises the alert on the caller's thread with subject and
            // message unchanged.
            logger.Warn($"SessionService ActivityAlert - {subject}: {message}");
            ActivityAlertRaised?.Invoke(this, new SessionAlertEventArgs { Subject = subject, Message = message });
        }

        public void ResetSessionTimer()
        {
            lock (counterLock)
            {
                // Reloads only the session counter; the idle counter and the counting flag stay as
                // they are.
                CurrentSessionCounter = sessionTimeout;
            }
        }

        // Called holding focusLock. Does nothing when the target already has the focus (Focus() is not idempotent).
        private void FocusActivity(ISessionActivity target)
        {
            if (target == null || target == current)
            {
                return;
            }

            // The old activity loses the focus before the new one gains it, so two activities
            // never hold it at once.
            if (current != null)
            {
                Run(current.Unfocus, current, "Unfocus");
            }

            logger.Info($"SessionService Focus - {target.GetType().Name}");
            // Any focus ends the stopped state, so ResetCounters below turns counting back on.
            stopped = false;
            // Moves the target to the end of history, keeping one entry per activity; e.g. A, B
            // with A focused becomes B, A.
            history.Remove(target);
            history.Add(target);
            current = target;
            Run(target.Focus, target, "Focus");

            // Idle empties history, itself included, so an activity focused from Idle returns to
            // Idle when it completes.
            if (target == IdleActivity)
            {
                history.Clear();
            }
            // Every focus change restarts both countdowns from their full values.
            ResetCounters();
        }

        private void ResetCounters()
        {
            lock (counterLock)
            {
                CurrentSessionCounter = sessionTimeout;
                CurrentIdleTimerCounter = idleTimeout;
                counting = !stopped;
            }
        }

        /// <summary>
        /// Runs on the timer thread. Timeouts are decided under counterLock but acted on after it
        /// is released, so ResetActivities takes focusLock while counterLock is not held, in the
        /// order focusLock then counterLock that FocusActivity uses.
        /// </summary>
        private void Tick(object state)
        {
            bool sessionTimedOut = false;
            bool idleTimedOut = false;

            lock (counterLock)
            {
                if (counting)
                {
                    // current is read once so the HasTimer check and the branch see the same
                    // activity even if focus moves meanwhile.
                    ISessionActivity activity = current;
                    // A timed activity runs only the session counter; Idle, an untimed activity or
                    // no focus runs the idle counter. E.g. with timeout 90 and 1000 ms ticks, a
                    // timed activity left alone times out after 90 ticks.
                    if (activity != null && activity.HasTimer)
                    {
                        // A counter at 0 stays there, so each timeout fires once until something
                        // reloads it; a configured timeout of 0 or less never fires.
                        if (CurrentSessionCounter > 0)
                        {
                            CurrentSessionCounter--;
                            sessionTimedOut = CurrentSessionCounter == 0;
                        }
                    }
                    else if (CurrentIdleTimerCounter > 0)
                    {
                        CurrentIdleTimerCounter--;
                        idleTimedOut = CurrentIdleTimerCounter == 0;
                    }
                }
            }

            if (sessionTimedOut)
            {
                logger.Info("SessionService - session timed out");
                // Returns to Idle before SessionTimeout is raised, so handlers already see the
                // reset.
                ResetActivities();
                SessionTimeout?.Invoke(this, EventArgs.Empty);
            }

            if (idleTimedOut)
            {
                logger.Info("SessionService - idle timed out");
                // Either way the idle counter ends at 0: ResetActivities reloads it, so it is
                // zeroed again, and the idle timeout fires once until ActivityDetected or a focus
                // change reloads it.
                if (current != IdleActivity)
                {
                    ResetActivities();
                    lock (counterLock)
                    {
                        CurrentIdleTimerCounter = 0;
                    }
                }
                SessionIdleTimeout?.Invoke(this, EventArgs.Empty);
            }

            if (isDebugMode)
            {
                // Raised every tick, even when not counting.
                DebugStatusEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        // Activities throw from Unfocus/Complete when they never got that far (devices set in Focus, bills in Reload).
        private static void Run(Action action, ISessionActivity activity, string what)
        {
            // Exceptions are logged and swallowed, so a failing callback never leaves a focus
            // change half done.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"SessionService - {activity.GetType().Name}.{what} failed");
            }
        }
    }
}
