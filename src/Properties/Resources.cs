using System.Drawing;
using System.IO;

namespace WealthLabPro.Properties
{
    /// <summary>
    /// The program's resources: the streaming status images are blank placeholders, the tone is
    /// the embedded shortbep.wav.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Streaming
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap StreamingDisconnect
        {
            get { return new Bitmap(16, 16); }
        }

        internal static UnmanagedMemoryStream shortbep
        {
            get { return (UnmanagedMemoryStream)typeof(Resources).Assembly.GetManifestResourceStream("WealthLabPro.Properties.shortbep.wav"); }
        }
    }
}
