/*
 * Picks the WPF data template for a settings tab from the runtime type of its view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace PdfStamper.ViewModels
{
    public class SettingTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SignatureTemplate { get; set; }
        public DataTemplate IntoProductionTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item returns no template. A non-null item that is not a BaseSettingViewModel
            // makes this cast throw InvalidCastException.
            var viewModel = (BaseSettingViewModel)item;

            if (viewModel == null)
            {
                return null;
            }

            if (viewModel is SignatureSettingViewModel)
            {
                return SignatureTemplate;
            }
            else if (viewModel is IntoProductionSettingViewModel)
            {
                return IntoProductionTemplate;
            }
            else
            {
                // Any other view model subtype is rejected.
                throw new System.NotSupportedException();
            }
        }
    }
}
