/*
 * Holds the settings for one stamp (image bytes, header and role text, a position, page choice and
 * pixel-free integer offsets) and supplies a factory for default values.
 */
using PdfStamper.Resources;

namespace PdfStamper.Models
{
    public class SettingItemModel
    {
        public string TypeName { get; set; }
        public byte[] Image { get; set; }

        public string StampHeader { get; set; }
        public string ProductionRole { get; set; }
        public Position Position { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public int PageNumber { get; set; }
        public bool IsOnLastPage { get; set; }
        public int OffsetPreviousX { get; set; }
        public int OffsetPreviousY { get; set; }

        /// <summary>
        /// Each call builds a new instance, loading the image from the embedded logo.png resource
        /// and the header and role text from the project's resource strings, so the defaults are
        /// never shared between callers.
        /// </summary>
        public static SettingItemModel GetDefault()
        {
            return new SettingItemModel
            {
                TypeName = string.Empty,
                Image = EmbeddedResources.GetEmbeddedImage("logo.png"),
                StampHeader = Properties.Resources.DefaultStampHeader,
                ProductionRole = Properties.Resources.DefaultProductionRole,
                Position = Position.LeftBottom,
                OffsetX = 70,
                OffsetY = 125,
                IsOnLastPage = true,
                PageNumber = 1,
                OffsetPreviousX = 0,
                OffsetPreviousY = 30
            };
        }
    }
}
