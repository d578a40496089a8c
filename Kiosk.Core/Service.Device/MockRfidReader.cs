/*
 * A switched-off RFID reader that adds nothing to MockDevice.
 */
namespace Service.Device
{
    public class MockRfidReader : MockDevice, IRfidReader
    {
    }
}
