/*
 * Persistence contract for the user id, the token and a format marker, consumed by
 * LegacyCredentialPurge.
 */
namespace IxveLor.Common.Helpers;

public interface ICredentialStore
{
    void RememberUser(int userId, string token);
    void ForgetUser();
    string? GetToken();
    int? GetUserId();
    bool HasFormatMarker();
    void WriteFormatMarker();
}
