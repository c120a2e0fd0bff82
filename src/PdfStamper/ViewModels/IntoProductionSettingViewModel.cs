/*
 * Holds the editable settings of the into-production stamp: the shared base position settings plus
 * a production role. The values come from a stored model when one is given, and otherwise from
 * IntoProductionSettingModel defaults.
 */
using Ascon.Pilot.SDK;
using PdfStamper.Models;

namespace PdfStamper.ViewModels
{
    public class IntoProductionSettingViewModel : BaseSettingViewModel
    {
        private readonly ISettingListener _settingListener;
        private string _productionRole;

        public IntoProductionSettingViewModel(ISettingListener settingListener, IntoProductionSettingModel model = null)
            :base(settingListener)
        {
            _settingListener = settingListener;

            // The fields are set directly here rather than through the property, so construction
            // reports no change to the listener.
            if (model == null)
            {
                SetDefaults();
                return;
            }

            FillWithData(model);
        }

        private void FillWithData(IntoProductionSettingModel model)
        {
            FillBaseWithData(model);
            _productionRole = model.ProductionRole;
        }

        private void SetDefaults()
        {
            var model = IntoProductionSettingModel.GetDefault();
            SetBaseDefaults(model);
            _productionRole = model.ProductionRole;
        }

        #region properties

        public string ProductionRole
        {
            get => _productionRole;
            set
            {
                _productionRole = value;
                NotifyOfPropertyChange(nameof(ProductionRole));
                // Every assignment notifies the listener, even when the value is equal. In
                // SettingsViewModel that rebuilds the models and saves all settings.
                _settingListener.OnSettingsChanged();
            }
        }

        #endregion

        public override string ToString()
        {
            return Properties.Resources.IntoProductionStampTabItemHeader;
        }
    }
}
