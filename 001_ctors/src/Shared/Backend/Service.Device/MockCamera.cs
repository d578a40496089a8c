namespace Service.Device
{
    public class MockCamera : MockDevice, ICamera
    {
    }
}
