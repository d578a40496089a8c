/*
 * A switched-off terminal: the sessions do nothing, CardRead is never raised and the serial number
 * is the empty string.
 */
using System;

namespace Service.Device
{
    public class MockNayaxTerminal : MockDevice, INayaxTerminal
    {
        public event EventHandler<string> CardRead;

        public void InfoSession()
        {
        }

        public void CancelSession()
        {
        }

        public string GetSerialNumber()
        {
            return string.Empty;
        }
    }
}
