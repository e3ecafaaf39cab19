using System;
using System.IO;
using Serilog;
using IxveLor.Logic.Models;

namespace IxveLor.Logic
{
    using Newtonsoft.Json;

    // Persists UserPreferences under %LOCALAPPDATA%\IxveLor\settings.json.
    // Reads and writes are synchronous, so the emergency sound decision can consult the saved
    // state directly.
    public sealed class UserPreferencesStore
    {
        public const string FolderName = "IxveLor";

        public const string FileName = "settings.json";

        // The client writes this file itself, so anything larger has an unknown explanation
        public const int MaxFileBytes = 65_536;

        // Null when no per-user local application data folder could be resolved, in which case
        // loading yields nothing (defaults apply) and saving attempts nothing.
        public string FilePath { get; }

        public UserPreferencesStore(string? filePath)
        {
            // A null path is allowed and means no storage; a relative path is rejected so the file
            // never depends on the working directory.
            if (filePath != null && !Path.IsPathFullyQualified(filePath))
            {
                throw new ArgumentException("The preferences file path must be fully qualified.", nameof(filePath));
            }

            FilePath = filePath;
        }

        // Resolves the shipped location without touching the disk; no folder is created here,
        // because loading from it is expected to find nothing on a first run. Roots that are
        // not an absolute path count as no per-user root.
        public static UserPreferencesStore CreateDefault()
        {
            return ForLocalAppData(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        }

        public static UserPreferencesStore ForLocalAppData(string localAppData)
        {
            if (string.IsNullOrEmpty(localAppData) || !Path.IsPathFullyQualified(localAppData))
            {
                Log.Warning("No per-user local application data folder; user preferences will not be loaded or saved");

                return new UserPreferencesStore(null);
            }

            return new UserPreferencesStore(Path.Combine(localAppData, FolderName, FileName));
        }

        // A missing file is the normal beginning of a first run and yields null silently;
        // an oversized, unreadable or unparsable file also degrades to null (defaults apply)
        // rather than taking down the login screen.
        public UserPreferences? Load()
        {
            if (FilePath == null || !File.Exists(FilePath))
            {
                return null;
            }

            try
            {
                // The size is checked on the open stream, so the read matches the file that was
                // measured.
                using var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (stream.Length > MaxFileBytes)
                {
                    Log.Warning("The user preferences file is too large ({Length} bytes); using the shipped defaults",
                        stream.Length);

                    return null;
                }

                using var reader = new StreamReader(stream);

                var preferences = JsonConvert.DeserializeObject<UserPreferences>(reader.ReadToEnd());

                // An empty or "null" file deserializes to null and is reported as empty.
                if (preferences == null)
                {
                    Log.Warning("The user preferences file is empty; using the shipped defaults");
                }

                return preferences;
            }
            catch (Exception exception)
            {
                Log.Warning("Could not read the user preferences file ({ErrorType}); using the shipped defaults", exception.GetType().Name);

                return null;
            }
        }

        // Never throws: a failed save only means the preference is not remembered this session.
        // The file is written to a sibling temp file and only moved over the real one once the
        // write has completed, so an interrupted write can never leave a truncated settings.json.
        public bool TrySave(UserPreferences preferences)
        {
            if (FilePath == null)
            {
                Log.Warning("User preferences cannot be saved: no per-user local application data folder");

                return false;
            }

            // Same folder as the target, so the move replaces the file on the same volume.
            var tempPath = FilePath + ".tmp";

            var created = false;

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)
                    ?? throw new IOException("The preferences path has no folder."));

                // Set once the folder exists, so a failure before this point has no temp file to
                // clean up.
                created = true;

                WriteToDisk(tempPath, JsonConvert.SerializeObject(preferences, Formatting.Indented));

                File.Move(tempPath, FilePath, overwrite: true);

                return true;
            }
            catch (Exception exception)
            {
                Log.Warning("Could not save the user preferences file ({ErrorType})", exception.GetType().Name);

                if (created)
                {
                    TryDeleteTempFile(tempPath);
                }

                return false;
            }
        }

        private static void WriteToDisk(string path, string content)
        {
            using var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);

            using (var writer = new StreamWriter(stream))
            {
                writer.Write(content);
                writer.Flush();

                // Forces the bytes to disk before the move, so the renamed file is never one whose
                // contents are still only buffered.
                stream.Flush(flushToDisk: true);
            }
        }

        private static void TryDeleteTempFile(string tempPath)
        {
            try
            {
                File.Delete(tempPath);
            }
            catch (Exception)
            {
                // Best effort: a stray temp file is overwritten by the next successful save,
                // and the real file stays untouched either way.
            }
        }
    }
}
