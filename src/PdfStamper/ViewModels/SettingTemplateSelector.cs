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
            var template = (BaseSettingViewModel)item;

            if (template == null)
            {
                return null;
            }

            if (template is SignatureSettingViewModel)
            {
                return SignatureTemplate;
            }
            else if (template is IntoProductionSettingViewModel)
            {
                return IntoProductionTemplate;
            }
            else
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
