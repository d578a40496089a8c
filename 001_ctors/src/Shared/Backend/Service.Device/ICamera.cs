namespace Service.Device
{
    public interface ICamera : IDevice
    {
    }
}
