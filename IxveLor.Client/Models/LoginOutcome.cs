namespace IxveLor.Client.Models;

/// <summary>
/// How a login request proceeds.
/// </summary>
public enum LoginOutcome
{
    /// <summary>
    /// The login was refused; no session was started.
    /// </summary>
    Failed,

    /// <summary>
    /// The API demands the e-mailed code before a session is started.
    /// </summary>
    MfaRequired,

    /// <summary>
    /// The user is signed in with an app token.
    /// </summary>
    Authenticated
}
