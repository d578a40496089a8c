/*
 * A terminal device that exposes a serial number, empty in its Mock.
 */
namespace Service.Device
{
    public interface ICastlesTerminal : IDevice
    {
        string SerialNumber { get; }
    }
}
