namespace SQLBeauty.App.Settings
{
    /// <summary>
    /// Outcome of loading the settings file.
    /// </summary>
    public enum SettingsLoadResult
    {
        /// <summary>Settings file was present and parsed cleanly.</summary>
        Loaded,
        /// <summary>No settings file on disk &mdash; treat as first run.</summary>
        Missing,
        /// <summary>File existed but failed to parse and was backed up.</summary>
        CorruptBackedUp,
        /// <summary>File existed but could not be read.</summary>
        Unreadable,
    }
}
