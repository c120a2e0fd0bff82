/*
 * Defines the placement settings shared by every stamp kind; the kind is fixed at construction, so
 * each derived model always reports its own kind.
 */
namespace PdfStamper.Models
{
    public class BaseSettingModel
    {
        public BaseSettingModel(SettingType settingType)
        {
            SettingType = settingType;
        }
        /// <summary>
        /// Has no setter, and the JSON converter reads this value to choose which derived type to
        /// build.
        /// </summary>
        public SettingType SettingType { get; }
        public Position Position { get; set; }
        public int OffsetX { get; set; } 
        public int OffsetY { get; set; } 
        public int PageNumber { get; set; }
        public bool IsOnLastPage { get; set; }
        public int OffsetPreviousX { get; set; } 
        public int OffsetPreviousY { get; set; }
        public bool PutStamp { get; set; }

    }

    public enum Position
    {
        LeftTop,
        RightTop,
        LeftBottom,
        RightBottom
    }

    public enum SettingType
    {
        Signature,
        IntoProduction
    }
}
