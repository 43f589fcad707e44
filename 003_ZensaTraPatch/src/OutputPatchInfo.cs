using System.Linq;

namespace ZensaTra.Patch
{
    /// <summary>
    /// This class descibes a pixel output's resolution and name
    /// </summary>
    public class OutputPatchInfo
    {
        /// <summary>
        /// The patch name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The output width. This width might differ from the patched preview resolution as
        /// the user might have changed its patch resolution (Zoom).
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// The output height. This height might differ from the patched preview resolution as
        /// the user might have changed its patch resolution (Zoom).
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// This value defines whether the PixelPatch Player should output this
        /// patch with a specific maximum framerate. If its value is -1 the framerate is dependend on the
        /// current playback mode of your clips.
        /// </summary>
        public int MaximumFramerate { get; set; }

        /// <summary>
        /// Generates a new instance of OutputPatchInfo without specific MaximumFramerate
        /// </summary>
        /// <param name="name">Desired patch name</param>
        /// <param name="w">Output width</param>
        /// <param name="h">Output height</param>
        internal OutputPatchInfo(string name, int w, int h)
        {
            Name = name;
            Width = w;
            Height = h;
            // -1 is the "no limit" marker that WriteToXml uses to leave MaximumFramerate out.
            MaximumFramerate = -1;
        }

        /// <summary>
        /// Generates a new instance of OutputPatchInfo with a specific MaximumFramerate (= playbackspeed)
        /// </summary>
        /// <param name="name">Desired patch name</param>
        /// <param name="w">Output width</param>
        /// <param name="h">Output height</param>
        /// <param name="maxFrameRate">The maximum playback speed</param>
        internal OutputPatchInfo(string name, int w, int h, int maxFrameRate)
            : this(name, w, h)
        {
            MaximumFramerate = maxFrameRate;
        }
    }
}
