/*
 * Contract of the session service. It hands out activities by type, optionally focusing them,
 * completes them and resets to idle. It raises events for session and idle timeouts, detected
 * activity, debug status and alerts. ActivityDetected and ResetSessionTimer restart the
 * countdowns.
 */
using System;

namespace Service.Session
{
    public interface ISessionService
    {
        event EventHandler SessionTimeout;
        event EventHandler<string> SessionActivityDetected;
        event EventHandler SessionIdleTimeout;
        event EventHandler DebugStatusEvent;
        event EventHandler<SessionAlertEventArgs> ActivityAlertRaised;

        T GetActivity<T>(bool focus = false) where T : ISessionActivity;
        void Complete(object sender, EventArgs e = null);
        void ActivityDetected(object sender, string message);
        void ActivityAlert(string subject, string message);
        void ResetActivities();
        void ResetSessionTimer();
        void Stop();
    }
}
