/*
 * Maps the family named by Constants.FONT_NAME, matched ignoring case and whatever the bold or
 * italic flags, to one face key whose bytes come from the embedded Roboto-Regular.ttf; every other
 * family goes to the platform resolver.
 */
using PdfSharp.Fonts;
using System;

namespace PdfStamper.Resources
{
    internal class FontResolver : IFontResolver, IFontResolverMarker
    {
        private const string RobotoRegularFontName = "Roboto#Regular";

        public byte[] GetFont(string faceName)
        {
            // Only the key that ResolveTypeface hands out can be served here.
            if (faceName != RobotoRegularFontName)
            {
                throw new NotSupportedException($"Font '{faceName}' is not supported.");
            }

            return EmbeddedResources.GetEmbeddedFont("Roboto-Regular.ttf");
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (familyName.Equals(Constants.FONT_NAME, StringComparison.OrdinalIgnoreCase))
            {
                return new FontResolverInfo(RobotoRegularFontName);
            }

            return PlatformFontResolver.ResolveTypeface(familyName, isBold, isItalic);
        }
    }
}
