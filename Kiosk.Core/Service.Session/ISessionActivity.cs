/*
 * Shared contract of every session activity: focus and completion state, a Completed event, and
 * HasTimer, which picks the countdown SessionService runs.
 */
using System;

namespace Service.Session
{
    public interface ISessionActivity
    {
        event EventHandler Completed;

        bool IsCompleted { get; set; }
        bool IsFocused { get; }
        bool HasTimer { get; }

        void Focus();
        void Unfocus();
        void Complete();
    }
}
