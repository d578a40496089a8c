/*
 * A switched-off terminal whose SerialNumber is always the empty string.
 */
namespace Service.Device
{
    public class MockCastlesTerminal : MockDevice, ICastlesTerminal
    {
        public string SerialNumber => string.Empty;
    }
}
