/*
 * An empty interface implemented by AlertService; it declares no members, so Start is called
 * through the class.
 */
namespace Service.Alert
{
    public interface IAlertService
    {
    }
}
