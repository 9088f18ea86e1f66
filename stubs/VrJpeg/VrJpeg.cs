// Stand-in for the VrJpeg library, which no registry here serves: only the members that
// MainWindow calls. MetadataExtractor reads the XMP, extended segments included.
using MetadataExtractor.Formats.Jpeg;
using MetadataExtractor.Formats.Xmp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using XmpCore;

namespace VrJpeg
{
    public static class VrJpegMetadataReader
    {
        public static IEnumerable<XmpDirectory> ReadMetadata(string path)
        {
            return JpegMetadataReader.ReadMetadata(path, new IJpegSegmentMetadataReader[] { new XmpReader() }).OfType<XmpDirectory>();
        }
    }

    public class GPanorama
    {
        private const string ImageNamespace = "http://ns.google.com/photos/1.0/image/";

        public GPanorama(List<XmpDirectory> directories)
        {
            // Registered here so that photos without this namespace are asked without an error.
            XmpMetaFactory.SchemaRegistry.RegisterNamespace(ImageNamespace, "GImage");
            foreach (var directory in directories)
            {
                var data = directory.XmpMeta == null ? null : directory.XmpMeta.GetPropertyString(ImageNamespace, "Data");
                if (data != null)
                {
                    ImageData = Convert.FromBase64String(data.PadRight((data.Length + 3) / 4 * 4, '='));
                    return;
                }
            }
        }

        public byte[] ImageData { get; private set; }
    }

    public static class VrJpegHelper
    {
        public static Bitmap ExtractRightEye(GPanorama panorama)
        {
            if (panorama.ImageData == null)
            {
                return null;
            }
            return new Bitmap(new MemoryStream(panorama.ImageData));
        }

        public static Bitmap ComposeEyes(Bitmap left, Bitmap right)
        {
            var sbs = new Bitmap(left.Width + right.Width, Math.Max(left.Height, right.Height));
            using (var graphics = Graphics.FromImage(sbs))
            {
                graphics.DrawImage(left, new Rectangle(0, 0, left.Width, left.Height));
                graphics.DrawImage(right, new Rectangle(left.Width, 0, right.Width, right.Height));
            }
            return sbs;
        }
    }
}
