/*
 * Provides the settings of the into-production stamp, adding a role text to the shared placement
 * settings.
 */
namespace PdfStamper.Models
{
    public class IntoProductionSettingModel : BaseSettingModel
    {
        public IntoProductionSettingModel() : base(SettingType.IntoProduction) { }
        public string ProductionRole { get; set; }

        /// <summary>
        /// Each call builds a new instance: bottom-left anchor, offsets 70 and 125, last page, page
        /// 1 and previous-stamp Y offset 30, all of which pass IsValid.
        /// </summary>
        public static IntoProductionSettingModel GetDefault()
        {
            return new IntoProductionSettingModel
            {
                ProductionRole = Properties.Resources.DefaultProductionRole,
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
