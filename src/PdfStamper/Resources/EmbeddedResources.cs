/*
 * Returns the bytes of images and fonts embedded in the executing assembly. Each is found by a
 * fixed, folder-specific resource-name prefix and copied out through Tools.StreamToArray.
 */
using System.Reflection;

namespace PdfStamper.Resources
{
    internal class EmbeddedResources
    {
        public static byte[] GetEmbeddedImage(string image)
        {
            // The full manifest name is the fixed prefix joined by a dot to the name the caller
            // passes.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"PdfStamper.Resources.Images.{image}"))
            {
                return Tools.StreamToArray(stream);
            }
        }

        public static byte[] GetEmbeddedFont(string fontName)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"PdfStamper.Resources.Fonts.{fontName}"))
            {
                return Tools.StreamToArray(stream);
            }
        }
    }
}
