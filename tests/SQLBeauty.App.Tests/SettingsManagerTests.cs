/*
 * Tests SettingsManager.Load and Save against a settings.json in a per-instance temp folder, which
 * Dispose removes. Load reports through SettingsLoadResult whether the file was missing, corrupt
 * or read. In every case it must still return a usable AppSettings.
 */
using System;
using System.IO;
using SQLBeauty.App.Settings;
using SQLBeauty.Core;
using Xunit;

namespace SQLBeauty.App.Tests
{
    public sealed class SettingsManagerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "SQLBeautyTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _path;

        public SettingsManagerTests()
        {
            Directory.CreateDirectory(_dir);
            _path = Path.Combine(_dir, "settings.json");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void Load_MissingFileGivesDefaults()
        {
            SettingsLoadResult result;
            AppSettings settings = SettingsManager.Load(_path, out result);
            Assert.Equal(SettingsLoadResult.Missing, result);
            Assert.Equal("tsql", settings.Behavior.StartupDialect);
        }

        [Fact]
        public void Load_CorruptFileIsCopiedToBrokenAndDefaultsAreUsed()
        {
            // These bytes are not a valid settings document. The test requires both the backup
            // copy and the original file to keep them unchanged.
            byte[] corrupt = { 0x7B, 0x20, 0x22, 0x41, 0xE3, 0x81, 0x82 };
            File.WriteAllBytes(_path, corrupt);

            SettingsLoadResult result;
            AppSettings settings = SettingsManager.Load(_path, out result);

            Assert.Equal(SettingsLoadResult.CorruptBackedUp, result);
            Assert.Equal(corrupt, File.ReadAllBytes(SettingsManager.BrokenPath(_path)));
            Assert.Equal(corrupt, File.ReadAllBytes(_path));
            // 1200 is the default window width, so this shows the defaults were used.
            Assert.Equal(1200, settings.Window.Width);
        }

        [Fact]
        public void SaveThenLoad_KeepsValuesAndWritesEnumsAsNames()
        {
            var settings = AppSettings.CreateDefault();
            settings.FormatOptions.KeywordCase = KeywordCaseOption.Lower;
            settings.Behavior.FileDropMode = FileDropMode.Append;
            settings.Window.IsMaximized = true;
            SettingsManager.Save(settings, _path);
            // The second Save writes over an existing file. It must succeed and leave no ".tmp"
            // file beside it.
            settings.AutoFormat = true;
            SettingsManager.Save(settings, _path);

            // Enums are written by name, and the "key": "value" spacing means the JSON is
            // indented.
            Assert.Contains("\"KeywordCase\": \"Lower\"", File.ReadAllText(_path));
            Assert.False(File.Exists(_path + ".tmp"));
            SettingsLoadResult result;
            AppSettings loaded = SettingsManager.Load(_path, out result);
            Assert.Equal(SettingsLoadResult.Loaded, result);
            Assert.Equal(KeywordCaseOption.Lower, loaded.FormatOptions.KeywordCase);
            Assert.Equal(FileDropMode.Append, loaded.Behavior.FileDropMode);
            Assert.True(loaded.Window.IsMaximized);
            Assert.True(loaded.AutoFormat);
        }

        [Fact]
        public void Load_PartialJsonGetsItsMissingSectionsBack()
        {
            // A section set explicitly to null and sections that are left out are both refilled
            // with defaults, while values that are present are kept.
            File.WriteAllText(_path, "{ \"AutoFormat\": true, \"Window\": null }");
            SettingsLoadResult result;
            AppSettings loaded = SettingsManager.Load(_path, out result);

            Assert.Equal(SettingsLoadResult.Loaded, result);
            Assert.True(loaded.AutoFormat);
            Assert.NotNull(loaded.Window);
            Assert.NotNull(loaded.FormatOptions);
            Assert.NotNull(loaded.Editor);
            Assert.NotNull(loaded.Io);
            Assert.NotNull(loaded.Behavior);
        }
    }
}
