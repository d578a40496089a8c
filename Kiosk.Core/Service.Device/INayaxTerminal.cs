using System;

namespace Service.Device
{
    public interface INayaxTerminal : IDevice
    {
        // The number of the card presented during an info session.
        event EventHandler<string> CardRead;

        /// <summary>
        /// A card presented during this session is reported through CardRead; CancelSession ends
        /// the session.
        /// </summary>
        void InfoSession();
        void CancelSession();
        string GetSerialNumber();
    }
}
