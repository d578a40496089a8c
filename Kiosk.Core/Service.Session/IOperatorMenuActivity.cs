/*
 * Marks the operator menu activity; it adds no members to ISessionActivity.
 */
namespace Service.Session
{
    public interface IOperatorMenuActivity : ISessionActivity
    {
    }
}
