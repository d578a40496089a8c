/*
 * Marks the activity SessionService falls back to; it adds no members.
 */
namespace Service.Session
{
    public interface IIdleActivity : ISessionActivity
    {
    }
}
