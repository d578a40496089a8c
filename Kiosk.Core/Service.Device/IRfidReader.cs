/*
 * An RFID reader device with only the common IDevice members.
 */
namespace Service.Device
{
    public interface IRfidReader : IDevice
    {
    }
}
