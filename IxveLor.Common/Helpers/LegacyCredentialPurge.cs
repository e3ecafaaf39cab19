/*
 * Clears stored credentials that have no format marker, then writes the marker so that later runs
 * leave those credentials alone.
 */
namespace IxveLor.Common.Helpers;

public sealed record LegacyCredentialPurgeResult(bool Purged, string? ErrorType);

public static class LegacyCredentialPurge
{
    public static LegacyCredentialPurgeResult PurgeLegacyCredentials(ICredentialStore store)
    {
        try
        {
            // No token means there is nothing to clear, and a marker means the credentials are
            // already current; in the no-token case the marker is not written.
            if (store.GetToken() is null || store.HasFormatMarker())
            {
                return new LegacyCredentialPurgeResult(Purged: false, ErrorType: null);
            }

            store.ForgetUser();
            store.WriteFormatMarker();

            return new LegacyCredentialPurgeResult(Purged: true, ErrorType: null);
        }
        catch (Exception exception)
        {
            // Failures are reported by exception type name instead of being thrown; a failure
            // after ForgetUser leaves the credentials cleared but no marker written.
            return new LegacyCredentialPurgeResult(Purged: false, ErrorType: exception.GetType().Name);
        }
    }
}
