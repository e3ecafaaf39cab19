namespace IxveLor.Logic.Models
{
    // The state LoginAsync leaves behind when the server demands a code - a two-step
    // verification. Holds the opaque MFA token rather than the partially authenticated
    // session token, so the UI never receives (and can never complete anything with) the
    // latter.
    internal sealed class PendingMfaChallenge
    {
        public PendingMfaChallenge(
            int userId,
            string mfaToken,
            string? displayEmail,
            string? fullName,
            bool rememberMe)
        {
            UserId = userId;
            MfaToken = mfaToken;
            DisplayEmail = displayEmail;
            FullName = fullName;
            RememberMe = rememberMe;
        }

        public int UserId { get; }

        /// <summary>
        /// The only credential held; verification and resend both need it.
        /// </summary>
        public string MfaToken { get; }

        public string? DisplayEmail { get; }

        public string? FullName { get; }

        /// <summary>
        /// Captured at login so the verified token is remembered only when asked.
        /// </summary>
        public bool RememberMe { get; }
    }

    // The destination details shown on the verification step; carries no credential of any
    // kind, so the UI can never resume the challenge on its own.
    public sealed class PendingMfaInfo
    {
        public PendingMfaInfo(string? displayEmail, string? fullName)
        {
            DisplayEmail = displayEmail;
            FullName = fullName;
        }

        public string? DisplayEmail { get; }

        public string? FullName { get; }
    }
}
