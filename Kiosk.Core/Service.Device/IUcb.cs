/*
 * A marker interface adding nothing to IDevice, so DeviceService can find it by type.
 */
namespace Service.Device
{
    public interface IUcb : IDevice
    {
    }
}
