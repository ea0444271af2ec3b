/*
 * Loads and saves AppSettings as indented JSON in settings.json next to the executable. The plain
 * Load falls back to defaults for any missing, unreadable or unparsable file. The overload with a
 * result reports which case happened and copies a corrupt file to a .broken backup. Save writes
 * through a temporary file that then replaces the target, so an interrupted save leaves the
 * previous file in place.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SQLBeauty.App.Settings
{
    public static class SettingsManager
    {
        private const string FileName = "settings.json";

        /// <summary>
        /// StringEnumConverter stores enum values such as DefaultSaveEncoding by name instead of by
        /// number.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            Converters = { new StringEnumConverter() }
        };

        public static string SettingsPath
        {
            get
            {
                // The folder of the running executable is used, so each installed copy keeps its
                // own settings.
                return Path.Combine(System.Windows.Forms.Application.StartupPath, FileName);
            }
        }

        public static AppSettings Load()
        {
            return Load(SettingsPath);
        }

        public static AppSettings Load(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            // A missing file is the normal first-run case and yields defaults without an error.
            if (!File.Exists(path))
            {
                return AppSettings.CreateDefault();
            }
            try
            {
                AppSettings settings = JsonConvert.DeserializeObject<AppSettings>(
                    File.ReadAllText(path, Encoding.UTF8),
                    SerializerSettings);
                // A body that deserializes to null, such as the literal null, also yields
                // defaults.
                if (settings == null)
                {
                    return AppSettings.CreateDefault();
                }
                settings.EnsureNoNulls();
                return settings;
            }
            catch (JsonException)
            {
                // Parse and read failures are swallowed here; the file is left as it is until the
                // next Save to this path replaces it.
                return AppSettings.CreateDefault();
            }
            catch (IOException)
            {
                return AppSettings.CreateDefault();
            }
            catch (UnauthorizedAccessException)
            {
                return AppSettings.CreateDefault();
            }
        }

        /// <summary>
        /// <see cref="Load(string)"/> と同じだが、読み込みの結果も返す。
        ///
        /// 壊れていた場合は何もせずリセットすると、それ以前の設定を失うのに知る術がない。
        /// そのため .broken へ複製してから既定値に戻す。複製に失敗した場合は、
        /// 元ファイルを残したまま既定値を返す。元ファイルは移動しない。
        /// </summary>
        public static AppSettings Load(string path, out SettingsLoadResult result)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            if (!File.Exists(path))
            {
                result = SettingsLoadResult.Missing;
                return AppSettings.CreateDefault();
            }

            // Reading and parsing are separated so that a file that cannot be read is reported as
            // Unreadable and is never copied to .broken.
            string body;
            try
            {
                body = File.ReadAllText(path, Encoding.UTF8);
            }
            catch (IOException)
            {
                result = SettingsLoadResult.Unreadable;
                return AppSettings.CreateDefault();
            }
            catch (UnauthorizedAccessException)
            {
                result = SettingsLoadResult.Unreadable;
                return AppSettings.CreateDefault();
            }

            try
            {
                AppSettings loaded = JsonConvert.DeserializeObject<AppSettings>(body, SerializerSettings);
                // A null result falls through to the backup below, the same as a parse error.
                if (loaded != null)
                {
                    loaded.EnsureNoNulls();
                    result = SettingsLoadResult.Loaded;
                    return loaded;
                }
            }
            catch (JsonException)
            {
                // 読めているのに壊れている → .broken へ回す。
            }

            try
            {
                // The original stays where it is; only a copy goes to .broken, overwriting any
                // earlier backup.
                File.Copy(path, BrokenPath(path), true);
                result = SettingsLoadResult.CorruptBackedUp;
            }
            catch (IOException)
            {
                // 退避できなかった(同名フォルダがある等)。元ファイルを残して失敗扱い。
                result = SettingsLoadResult.Unreadable;
            }
            catch (UnauthorizedAccessException)
            {
                result = SettingsLoadResult.Unreadable;
            }
            return AppSettings.CreateDefault();
        }

        /// <summary>
        /// 壊れていた設定を退避するファイル名。
        ///
        /// 単一の .broken を使うので、再度壊れたら前回の退避先を上書きする。
        /// </summary>
        public static string BrokenPath(string path)
        {
            return path + ".broken";
        }

        public static void Save(AppSettings settings)
        {
            Save(settings, SettingsPath);
        }

        /// <summary>
        /// 一時ファイルに書いてから置き換える。直接上書きすると、書き込み途中で
        /// 落ちたときに設定ファイルが壊れたままになる。.tmp に書いて成功してから
        /// 差し替えることで、落ちても従来の settings.json は残る。
        /// </summary>
        public static void Save(AppSettings settings, string path)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            string body = JsonConvert.SerializeObject(settings, SerializerSettings);
            // The temporary name is fixed, so a .tmp left by an interrupted save is truncated and
            // reused by the next one.
            string tmp = path + ".tmp";
            using (FileStream stream = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None))
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                writer.Write(body);
                // The writer is flushed into the stream first, then Flush(true) forces the bytes
                // to disk. The using blocks close the file before File.Replace or File.Move takes
                // it.
                writer.Flush();
                stream.Flush(true);
            }

            // File.Replace needs an existing target, so a first save moves the file instead; no
            // backup copy is kept.
            if (File.Exists(path))
            {
                File.Replace(tmp, path, null, true);
            }
            else
            {
                File.Move(tmp, path);
            }
        }
    }
}
