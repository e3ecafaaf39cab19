/*
 * Persists the user id, the auth token and a credential-format marker as separate small text files
 * in the current user's assembly-scoped isolated store. Each method opens its own store and
 * disposes it, so no state is held between calls. Reads return null when a file is missing, and
 * writes use FileMode.Create, which replaces any earlier content.
 */
using System.IO.IsolatedStorage;

namespace IxveLor.Common.Helpers;

public static class IsolatedStorageHelper
{
    private const string TokenKey = "AuthToken";
    private const string UserIdKey = "UserId";
    private const string FormatMarkerKey = "CredentialFormat";
    /// <summary>
    /// Text written into the marker file; HasFormatMarker checks only whether the file exists,
    /// never this value.
    /// </summary>
    private const string FormatMarkerValue = "2";

    public static void RememberUser(int userId, string token)
    {
        // The id is written before the token, so if SaveToken throws, an id is left without a
        // token and IsUserRemembered reports false.
        SaveUserId(userId);
        SaveToken(token);
    }

    public static void ForgetUser()
    {
        // Both deletions skip missing files, so ForgetUser does nothing when no credentials are
        // stored.
        DeleteToken();
        DeleteUserId();
    }

    public static bool HasFormatMarker()
    {
        using var isolatedStorage = IsolatedStorageFile.GetUserStoreForAssembly();

        // Presence alone counts, so an empty marker file or one with different content still
        // returns true.
        return isolatedStorage.FileExists(FormatMarkerKey);
    }

    public static void WriteFormatMarker()
    {
        using var isolatedStorage = IsolatedStorageFile.GetUserStoreForAssembly();
        using var file = new IsolatedStorageFileStream(FormatMarkerKey, FileMode.Create, isolatedStorage);
        using var writer = new StreamWriter(file);
        writer.Write(FormatMarkerValue);
    }

    public static bool IsUserRemembered()
    {
        using var isolatedStorage = IsolatedStorageFile.GetUserStoreForAssembly();

        // Both files are required; a token alone or an id alone reports false.
        return isolatedStorage.FileExists(TokenKey) && isolatedStorage.FileExists(UserIdKey);
    }

    public static string? GetToken()
    {
        using var isolatedStorage = IsolatedStorageFile.GetUserStoreForAssembly();

        if (!isolatedStorage.FileExists(TokenKey))
        {
            return null;
        }

        using var file = new IsolatedStorageFileStream(TokenKey, FileMode.Open, isolatedStorage);
        using var reader = new StreamReader(file);

        // The whole file content is returned as-is, so an empty token file yields an empty string
        // rather than null.
        return reader.ReadToEnd();
    }

    public static int? GetUserId()
    {
        using var isolatedStorage = IsolatedStorageFile.GetUserStoreForAssembly();

        if (!isolatedStorage.FileExists(UserIdKey))
        {
            return null;
        }

        using var file = new IsolatedStorageFileStream(UserIdKey, FileMode.Open, isolatedStorage);
        using var reader = new StreamReader(file);

        // Empty or unparseable content yields null, the same result as a missing file.
        if (int.TryParse(reader.ReadToEnd(), out var userId))
        {
            return userId;
        }

        return null;
    }

    private static void SaveToken(string token)
    {
        using var isolatedStorage = IsolatedStorageFile.GetUserStoreForAssembly();
        using var file = new IsolatedStorageFileStream(TokenKey, FileMode.Create, isolatedStorage);
        using var writer = new StreamWriter(file);
        writer.Write(token);
    }

    private static void DeleteToken()
    {
        using var isolatedStorage = IsolatedStorageFile.GetUserStoreForAssembly();
        if (isolatedStorage.FileExists(TokenKey))
        {
            isolatedStorage.DeleteFile(TokenKey);
        }
    }

    private static void SaveUserId(int userId)
    {
        using var isolatedStorage = IsolatedStorageFile.GetUserStoreForAssembly();
        using var file = new IsolatedStorageFileStream(UserIdKey, FileMode.Create, isolatedStorage);
        using var writer = new StreamWriter(file);
        // The int is written as its decimal text, for example 42 becomes "42", which GetUserId
        // parses back.
        writer.Write(userId);
    }

    private static void DeleteUserId()
    {
        using var isolatedStorage = IsolatedStorageFile.GetUserStoreForAssembly();
        if (isolatedStorage.FileExists(UserIdKey))
        {
            isolatedStorage.DeleteFile(UserIdKey);
        }
    }
}
