/*
 * Session activity whose only addition is a CardSwiped event carrying a string.
 */
using System;

namespace Service.Session
{
    public interface ISVCRegistrationActivity : ISessionActivity
    {
        event EventHandler<string> CardSwiped;
    }
}
