/*
 * A camera device that reports each new frame as a Bitmap.
 */
using System;
using System.Drawing;

namespace Service.Device
{
    public interface ICamera : IDevice
    {
        event EventHandler<Bitmap> FrameChanged;
    }
}
