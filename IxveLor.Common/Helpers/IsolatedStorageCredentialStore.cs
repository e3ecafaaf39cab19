/*
 * Instance adapter that forwards each ICredentialStore call unchanged to the static
 * IsolatedStorageHelper. Code that needs the interface, such as LegacyCredentialPurge, can
 * therefore work with the per-user isolated storage files.
 */
namespace IxveLor.Common.Helpers;

public sealed class IsolatedStorageCredentialStore : ICredentialStore
{
    public void RememberUser(int userId, string token) => IsolatedStorageHelper.RememberUser(userId, token);

    public void ForgetUser() => IsolatedStorageHelper.ForgetUser();

    public string? GetToken() => IsolatedStorageHelper.GetToken();

    public int? GetUserId() => IsolatedStorageHelper.GetUserId();

    public bool HasFormatMarker() => IsolatedStorageHelper.HasFormatMarker();

    public void WriteFormatMarker() => IsolatedStorageHelper.WriteFormatMarker();
}
