/*
 * A switched-off camera: FrameChanged is never raised, so no frames arrive.
 */
using System;
using System.Drawing;

namespace Service.Device
{
    public class MockCamera : MockDevice, ICamera
    {
        public event EventHandler<Bitmap> FrameChanged;
    }
}
