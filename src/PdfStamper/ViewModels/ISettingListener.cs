/*
 * Lets a component be told that stamp settings changed, with no details passed.
 */
namespace PdfStamper.ViewModels
{
    public interface ISettingListener
    {
        void OnSettingsChanged();
    }
}
