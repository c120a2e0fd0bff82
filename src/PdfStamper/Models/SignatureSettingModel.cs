/*
 * Provides the settings of the signature stamp, adding image bytes and a header text to the shared
 * placement settings.
 */
using PdfStamper.Resources;

namespace PdfStamper.Models
{
    public class SignatureSettingModel : BaseSettingModel
    {
        public SignatureSettingModel():base(SettingType.Signature) { }
        public byte[] Image { get; set; }
        public string StampHeader { get; set; }


        /// <summary>
        /// Each call reads the embedded logo.png again and returns a new instance with the same
        /// placement defaults as the into-production model, so both kinds start from the same
        /// position.
        /// </summary>
        public static SignatureSettingModel GetDefault()
        {
            return new SignatureSettingModel()
            {
                Image = EmbeddedResources.GetEmbeddedImage("logo.png"),
                StampHeader = Properties.Resources.DefaultStampHeader,
                Position = Position.LeftBottom,
                OffsetX = 70,
                OffsetY = 125,
                IsOnLastPage = true,
                PageNumber = 1,
                OffsetPreviousX = 0,
                OffsetPreviousY = 30,
                PutStamp = true
            };
        }
    }
}
