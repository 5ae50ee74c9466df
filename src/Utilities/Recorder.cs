using Rhino;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace HIVE.Utilities
{
    public class Recorder
    {
        public bool _IsRecording = false;
        public bool _ExportFrames = false;
        public bool _CreateGIF = false;

        // The frames captured while recording, in iteration order
        internal readonly List<Bitmap> _Frames = new List<Bitmap>();

        private readonly string _ExportFolder = Path.Combine(Path.GetTempPath(), "HIVE_Frames");

        // Captures the active view as the frame of this iteration; exports it as an image when frames are exported
        internal void CaptureFrame(int iteration)
        {
            if (!_IsRecording) return;

            Bitmap frame = RhinoDoc.ActiveDoc.Views.ActiveView.CaptureToBitmap();
            if (frame == null) return;
            // Frames stay in memory as bitmaps, and nothing here clears or disposes them.
            _Frames.Add(frame);

            if (_ExportFrames)
            {
                Directory.CreateDirectory(_ExportFolder);
                // Five-digit padding keeps the names in order: iteration 42 gives Frame_00042.png.
                // Capturing the same iteration again overwrites its file.
                frame.Save(Path.Combine(_ExportFolder, $"Frame_{iteration:D5}.png"), ImageFormat.Png);
            }
        }
    }
}
