/*
 * Shared compile-time string constants: a settings key, two file extensions, a font name and a
 * caption text.
 */
namespace PdfStamper
{
    public class Constants
    {
        /// <summary>
        /// Other assemblies copy const values at compile time, so changes need them rebuilt.
        /// </summary>
        public const string STAMP_FEATURE_KEY       = "StampSettings-53b7b7b8-85af-4092-abf5-951c451d6862";

        public const string SIG_EXTENSION           = ".sig";
        public const string FONT_NAME               = "Roboto";
        public const string INTO_PRODUCTION  = "В ПРОИЗВОДСТВО РАБОТ";
        public const string SIGNATURE_STAMP_EXT     = ".stamp.sys";
    }
}
