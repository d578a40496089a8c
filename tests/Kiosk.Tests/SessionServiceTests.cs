/*
 * Drives SessionService with test activities that count their focus changes. The tests pin down
 * how focus moves between activities, how the session and idle timeouts return to the idle
 * activity, and what Stop and ResetActivities leave behind. StartSession writes the timing
 * settings, registers idle first and marks it as IdleActivity, adds First and Second, and only
 * then starts the session, so idle is the activity focused on start. The activities are fields, so
 * each test follows the counters of the same instances from start to end.
 */
using System;
using System.IO;
using System.Threading;
using DataModel.Repositories;
using Service.Configuration;
using Service.Configuration.Enums;
using Service.Session;
using Xunit;

namespace Kiosk.Tests
{
    public class SessionServiceTests : IDisposable
    {
        /// <summary>
        /// Marker interfaces let GetActivity&lt;T&gt; find First and Second by type.
        /// </summary>
        public interface IFirstActivity : ISessionActivity { }
        public interface ISecondActivity : ISessionActivity { }

        public class TestActivity : ISessionActivity
        {
            public event EventHandler Completed;
            public bool IsCompleted { get; set; } = true;
            public bool IsFocused { get; private set; }
            public bool HasTimer { get; set; } = true;
            public int Focused;
            public int Unfocused;

            /// <summary>
            /// Focusing marks the activity unfinished, and it stays so until the session completes
            /// it or Finish raises Completed.
            /// </summary>
            public void Focus()
            {
                Focused++;
                IsFocused = true;
                IsCompleted = false;
            }

            public virtual void Unfocus()
            {
                Unfocused++;
                IsFocused = false;
            }

            public void Complete() => IsCompleted = true;

            public void Finish() => Completed?.Invoke(this, EventArgs.Empty);
        }

        public class TestIdle : TestActivity, IIdleActivity
        {
            /// <summary>
            /// Idle marks itself completed each time it is unfocused.
            /// </summary>
            public override void Unfocus()
            {
                base.Unfocus();
                IsCompleted = true;
            }
        }

        public class First : TestActivity, IFirstActivity { }
        public class Second : TestActivity, ISecondActivity { }

        private readonly string dbFile = Path.Combine(Path.GetTempPath(), $"session-{Guid.NewGuid()}.sqlite");
        private readonly ConfigurationService config;
        /// <summary>
        /// Idle runs without a timer (HasTimer false), unlike First and Second.
        /// </summary>
        private readonly TestIdle idle = new TestIdle { HasTimer = false };
        private readonly First first = new First();
        private readonly Second second = new Second();

        public SessionServiceTests()
        {
            config = new ConfigurationService("TEST", new EquipmentRepositorySqlite($"Data Source={dbFile}"));
        }

        public void Dispose()
        {
            try { File.Delete(dbFile); } catch (IOException) { }
        }

        /// <summary>
        /// sessionTicks and idleTicks go into the TIMEOUTSECONDS settings, and the tests count them
        /// in ticks of tickMilliseconds. For example, 25 ticks of 20 ms gives 500 ms before a
        /// session timeout, and 200 ms is 10 ticks.
        /// </summary>
        private SessionService StartSession(int tickMilliseconds, int sessionTicks, int idleTicks, bool stopFirst = false)
        {
            config.SaveToDB(SettingNames.SESSION_TICKMILLISECONDS, tickMilliseconds.ToString());
            config.SaveToDB(SettingNames.SESSION_TIMEOUTSECONDS, sessionTicks.ToString());
            config.SaveToDB(SettingNames.SESSION_IDLETIMEOUTSECONDS, idleTicks.ToString());

            var session = new SessionService(config);
            session.AddActivity(idle);
            session.IdleActivity = idle;
            session.AddActivity(first);
            session.AddActivity(second);
            if (stopFirst)
            {
                session.Stop();
            }
            session.Start();
            return session;
        }

        [Fact]
        public void FocusMovesOneActivityAtATimeAndReturnsToTheLatestUnfinished()
        {
            var session = StartSession(1000, 60, 600);
            Assert.True(idle.IsFocused);

            // Without true, GetActivity only looks the activity up: idle keeps the focus and First
            // is never focused.
            Assert.Same(first, session.GetActivity<IFirstActivity>());
            Assert.True(idle.IsFocused);
            Assert.Equal(0, first.Focused);

            session.GetActivity<IFirstActivity>(true);
            // Asking again for the activity that already has focus does not focus it again, so
            // Focused stays at 1.
            session.GetActivity<IFirstActivity>(true);
            Assert.False(idle.IsFocused);
            Assert.Equal(1, first.Focused);
            Assert.EndsWith("+First", session.CurrentActivity);

            session.GetActivity<ISecondActivity>(true);
            Assert.False(first.IsFocused);
            // Finishing Second completes it and returns focus to First, the latest unfinished
            // activity, which is now focused for the second time.
            second.Finish();
            Assert.True(second.IsCompleted);
            Assert.True(first.IsFocused);
            Assert.Equal(2, first.Focused);

            // Completing an activity that has not the focus leaves the focus where it is, and it is no return target.
            session.GetActivity<ISecondActivity>(true);
            session.Complete(first, null);
            Assert.True(first.IsCompleted);
            Assert.True(second.IsFocused);
            session.Complete(second);
            // With First completed there is nothing to return to, so focus goes to idle and First
            // is not focused again.
            Assert.True(idle.IsFocused);
            Assert.Equal(2, first.Focused);
        }

        [Fact]
        public void TimeoutReturnsToIdleUnlessActivityResetsTheTimer()
        {
            // The session timeout is 25 ticks × 20 ms = 500 ms, and the idle timeout is 50 ticks ×
            // 20 ms = 1 s.
            var session = StartSession(20, 25, 50);
            var timedOut = new ManualResetEventSlim();
            var idleTimedOut = new ManualResetEventSlim();
            string detected = null;
            session.SessionTimeout += (s, e) => timedOut.Set();
            session.SessionIdleTimeout += (s, e) => idleTimedOut.Set();
            session.SessionActivityDetected += (s, e) => detected = e;

            session.GetActivity<IFirstActivity>(true);
            // Twenty key presses 40 ms apart span 800 ms, more than the 500 ms timeout, yet each
            // one resets the timer so no timeout fires.
            for (int i = 0; i < 20; i++)
            {
                session.ActivityDetected(this, "KeyDown");
                Assert.Equal("KeyDown", detected);
                Thread.Sleep(40);
            }
            Assert.False(timedOut.IsSet);
            Assert.True(first.IsFocused);

            // Once input stops, the timeout returns the session to idle and completes First; the
            // idle timeout follows after that.
            Assert.True(timedOut.Wait(20000));
            Assert.True(idle.IsFocused);
            Assert.True(first.IsCompleted);
            Assert.True(idleTimedOut.Wait(20000));
        }

        [Fact]
        public void StopLeavesNoActivityFocused_UntilResetActivitiesCompletesTheRestAndFocusesIdle()
        {
            // MainViewModel's out-of-service lock may come before IocContainer's task starts the session
            var session = StartSession(20, 500, 2, stopFirst: true);
            // Stopping before Start leaves nothing focused, and idle has not been focused at all.
            Assert.Null(session.CurrentActivity);
            Assert.Equal(0, idle.Focused);

            session.GetActivity<IFirstActivity>(true);
            session.GetActivity<ISecondActivity>(true);
            // Stop completes every activity and leaves none focused.
            session.Stop();
            Assert.Null(session.CurrentActivity);
            Assert.True(first.IsCompleted && second.IsCompleted);
            session.ActivityDetected(this, "KeyDown");
            Thread.Sleep(200);   // 10 ticks: no idle timeout brings Idle back
            Assert.Equal(0, idle.Focused);

            session.GetActivity<IFirstActivity>(true);
            session.GetActivity<ISecondActivity>(true);
            // ResetActivities completes the activities and focuses idle, its first focus in this
            // test.
            session.ResetActivities();

            Assert.True(first.IsCompleted);
            Assert.True(second.IsCompleted);
            Assert.Equal(2, first.Unfocused);
            Assert.Equal(2, second.Unfocused);
            Assert.True(idle.IsFocused);
            Assert.Equal(1, idle.Focused);
        }
    }
}
