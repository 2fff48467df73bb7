// Stand-in for Managed DirectX's Microsoft.DirectX.AudioVideoPlayback: no sound device,
// play and stop print a line.
using System;
using System.IO;

namespace Microsoft.DirectX.AudioVideoPlayback
{
    public class Audio
    {
        readonly string file;

        Audio(string file) { this.file = file; }

        /// <summary>
        /// Ending is never raised in this stub, unlike the real Audio, which raises it when
        /// playback ends.
        /// </summary>
        public event EventHandler Ending;

        public static Audio FromFile(string file)
        {
            if (!File.Exists(file))
                throw new FileNotFoundException("Audio file not found", file);
            return new Audio(file);
        }

        public void Play()
        {
            Console.WriteLine("[audio] playing " + file);
        }

        public void Stop()
        {
            Console.WriteLine("[audio] stopped " + file);
        }

        public void SeekCurrentPosition(double position, SeekPositionFlags flags) { }
    }

    public enum SeekPositionFlags { AbsolutePositioning }
}
