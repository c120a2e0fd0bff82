/*
 * Declares a parameterless callback for objects told that settings changed.
 */
namespace PdfStamper
{
    public interface ISettingListener
    {
        void OnSettingsChanged();
    }
}
