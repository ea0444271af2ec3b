/*
 * Holds file I/O settings: the encoding used when saving by default, UTF-8 without BOM unless
 * changed, and the last folder used, empty when there is none.
 */
using SQLBeauty.App.Io;

namespace SQLBeauty.App.Settings
{
    public sealed class IoSettings
    {
        public DefaultEncodingKind DefaultSaveEncoding { get; set; }
        public string LastDirectory { get; set; }

        public IoSettings()
        {
            DefaultSaveEncoding = DefaultEncodingKind.Utf8NoBom;
            LastDirectory = string.Empty;
        }

        public static IoSettings CreateDefault() => new IoSettings();
    }
}
