/*
 * Deletes files matching log-*.txt from the top level of one directory and counts successes and
 * failures instead of throwing. Nothing is deleted when the directory or its parent is a reparse
 * point, and enumeration skips reparse-point entries, so links are not followed. Read-only files
 * are made writable first so that Delete can succeed.
 */
namespace IxveLor.Common.Helpers;

public sealed record LegacyLogCleanupResult(int Deleted, int Failed);

public static class LegacyLogCleanup
{
    public const string LegacyLogPattern = "log-*.txt";

    public static LegacyLogCleanupResult DeleteLegacyLogs(string logDirectory)
    {
        var deleted = 0;
        var failed = 0;

        try
        {
            var directory = new DirectoryInfo(logDirectory);
            // A missing directory, or a reparse-point directory or parent, returns zero deleted
            // and zero failed.
            if (!directory.Exists || IsReparsePoint(directory) || IsReparsePoint(directory.Parent))
            {
                return new LegacyLogCleanupResult(deleted, failed);
            }

            // Simple matching applies * and ? as plain wildcards, and inaccessible entries are
            // skipped rather than raising errors.
            var options = new EnumerationOptions
            {
                MatchType = MatchType.Simple,
                RecurseSubdirectories = false,
                AttributesToSkip = FileAttributes.ReparsePoint,
                IgnoreInaccessible = true
            };

            foreach (var file in directory.EnumerateFiles(LegacyLogPattern, options))
            {
                try
                {
                    if (file.Attributes.HasFlag(FileAttributes.ReadOnly))
                    {
                        // Delete fails on a read-only file, so that flag is cleared first.
                        file.Attributes &= ~FileAttributes.ReadOnly;
                    }

                    file.Delete();
                    deleted++;
                }
                catch (IOException)
                {
                    failed++;
                }
                catch (UnauthorizedAccessException)
                {
                    failed++;
                }
            }
        }
        catch (Exception)
        {
            // A setup or enumeration error counts as a single failure, however many files remain,
            // and files already deleted stay counted.
            failed++;
        }

        return new LegacyLogCleanupResult(deleted, failed);
    }

    private static bool IsReparsePoint(DirectoryInfo? directory)
    {
        return directory is not null
            && directory.Exists
            && directory.Attributes.HasFlag(FileAttributes.ReparsePoint);
    }
}
