/*
 * Holds all user settings as one object graph serialized to and from JSON. The constructor fills
 * every section with defaults, so a JSON file that lacks a property keeps its default.
 * EnsureNoNulls repairs sections that the JSON sets to null; SettingsManager calls it after each
 * successful load.
 */
using SQLBeauty.Core;

namespace SQLBeauty.App.Settings
{
    /// <summary>
    /// アプリケーションのユーザ設定。JSON にシリアライズして保存する。
    /// </summary>
    public sealed class AppSettings
    {
        public int SchemaVersion { get; set; }
        public FormatOptions FormatOptions { get; set; }
        public WindowState Window { get; set; }
        public EditorAppearance Editor { get; set; }
        public IoSettings Io { get; set; }
        public BehaviorSettings Behavior { get; set; }

        /// <summary>
        /// true のとき、入力が変わるたびに整形を自動実行する。
        /// </summary>
        public bool AutoFormat { get; set; }

        public AppSettings()
        {
            // New settings start at schema version 1; a loaded file replaces it with its own value
            // when it has one.
            SchemaVersion = 1;
            FormatOptions = FormatOptions.CreateDefault();
            Window = WindowState.CreateDefault();
            Editor = EditorAppearance.CreateDefault();
            this.Io = IoSettings.CreateDefault();
            Behavior = BehaviorSettings.CreateDefault();
            AutoFormat = false;
        }

        public static AppSettings CreateDefault() => new AppSettings();

        /// <summary>
        /// 設定ファイルを部分的にしか持たない形式や古いバージョンから復元したとき、
        /// どこかのプロパティが null になり得るため、欠けている項目を補う。
        /// </summary>
        public void EnsureNoNulls()
        {
            // Only whole sections are replaced; null values inside a section, such as a null
            // FontName, are left as they are.
            if (FormatOptions == null)
            {
                FormatOptions = FormatOptions.CreateDefault();
            }
            if (Window == null)
            {
                Window = WindowState.CreateDefault();
            }
            if (Editor == null)
            {
                Editor = EditorAppearance.CreateDefault();
            }
            if (this.Io == null)
            {
                this.Io = IoSettings.CreateDefault();
            }
            if (Behavior == null)
            {
                Behavior = BehaviorSettings.CreateDefault();
            }
        }
    }
}
