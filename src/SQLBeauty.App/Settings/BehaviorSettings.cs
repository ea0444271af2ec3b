/*
 * Holds general behavior options with their defaults: startup dialect "tsql", drop mode Replace,
 * and both tray residence and the diff view turned off.
 */
namespace SQLBeauty.App.Settings
{
    public sealed class BehaviorSettings
    {
        public string StartupDialect { get; set; }
        public FileDropMode FileDropMode { get; set; }
        public bool TrayResident { get; set; }
        public bool DiffViewEnabled { get; set; }

        public BehaviorSettings()
        {
            StartupDialect = "tsql";
            FileDropMode = FileDropMode.Replace;
            TrayResident = false;
            DiffViewEnabled = false;
        }

        public static BehaviorSettings CreateDefault() => new BehaviorSettings();
    }
}
