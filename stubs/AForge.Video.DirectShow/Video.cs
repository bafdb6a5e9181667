// Stand-in for AForge.Video (not served): the new-frame event that the camera raises.
using System;
using System.Drawing;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        /// <summary>Valid only during the event; the camera disposes it afterwards.</summary>
        public Bitmap Frame { get; }
    }
}
