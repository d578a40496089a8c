/*
 * A switched-off IUcb device with only MockDevice's do-nothing members.
 */
namespace Service.Device
{
    public class MockUCB : MockDevice, IUcb
    {
    }
}
