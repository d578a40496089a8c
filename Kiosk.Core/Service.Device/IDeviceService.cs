/*
 * Lookup of devices by interface plus this machine's identifiers, as DeviceService implements it.
 */
namespace Service.Device
{
    public interface IDeviceService
    {
        T GetDevice<T>();
        long GetTeamViewerId();
        string GetIpAddress();
    }
}
