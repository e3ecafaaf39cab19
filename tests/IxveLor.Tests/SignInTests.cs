/*
 * Drives AppManager's sign-in paths through the Harness against canned API replies, then checks
 * what reached the fake transport and what landed in the credential store. Requests are read back
 * by position from Api.Sent, so each test depends on call order: login first, then code
 * verification, resend or the user-details fetch. A two-step sign-in is held as a pending
 * challenge between LoginAsync and the code calls, and cancelling it makes those calls fail
 * without a request. A remembered sign-in is tried only when the store carries the format marker.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace IxveLor.Tests;

/// <summary>
/// Sign in, two-step sign-in, stay signed in, log off.
/// </summary>
public class SignInTests
{
    [Fact]
    public async Task PlainSignInLoadsTheUserWithTheTokenAndRemembersIt()
    {
        using var harness = new Harness();

        // With rememberMe true, the helper's successful sign-in should also persist the user id,
        // token and marker checked below.
        await harness.SignInAliceAsync(rememberMe: true);

        // Sent[0] is the login POST, and the credentials travel nested under an oLogin object in
        // its JSON body.
        var login = JObject.Parse(harness.Api.Sent[0].Body!)["oLogin"]!;
        Assert.Equal("alice@northfield.example", (string?)login["Username"]);
        Assert.Equal("alice-pass", (string?)login["Password"]);
        // Sent[1] is the user-details GET, authorised as Basic with the login token Base64-encoded
        // rather than sent as plain text.
        Assert.Equal(Harness.Basic("tok-7"), harness.Api.Sent[1].Authorization);
        Assert.Equal("Alice Carter", harness.Manager.GetCurrentFullName());
        Assert.Equal(7, harness.Store.UserId);
        // The store keeps the already-encoded token, the same text that follows "Basic ", so a
        // remembered sign-in can send it unchanged.
        Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("tok-7")), harness.Store.Token);
        Assert.True(harness.Store.Marker);
    }

    [Fact]
    public async Task WrongPasswordShowsTheServersMessage()
    {
        using var harness = new Harness();
        // The 401 reply's Message field should reach the caller word for word.
        harness.Api.Reply("POST /v3/platform/user/login/v2", """{"Message":"ERROR: Username/Password incorrect"}""", HttpStatusCode.Unauthorized);

        var result = await harness.Manager.LoginAsync("alice@northfield.example", "nope", false);

        Assert.False(result.IsSucceeded);
        Assert.Equal("ERROR: Username/Password incorrect", result.Message);
        // A failed sign-in must leave no current user installed.
        Assert.Null(harness.Manager.GetUser());
    }

    [Fact]
    public async Task CodeSignInVerifiesTheCodeThenInstallsTheSession()
    {
        using var harness = new Harness();
        // MfaLogin's defaults give an empty token, the harness challenge token and IsMFA true,
        // which is the accepted two-step shape.
        harness.Api.Reply("POST /v3/platform/user/login/v2", Harness.MfaLogin());
        harness.Api.Reply("POST /v3/platform/user/mfa/verify", """{"Token":"tok-8"}""");
        harness.Api.Reply("GET /v3/platform/8", """[{"ID":8,"FullName":"Bob Evans","Email":"bob@riverside.example"}]""");

        var login = await harness.Manager.LoginAsync("bob@riverside.example", "bob-pass", true);
        // Even with rememberMe true, nothing is stored while only the challenge exists.
        Assert.True(login.Data.IsMFA);
        Assert.Equal("bob@riverside.example", harness.Manager.GetPendingMfa().DisplayEmail);
        Assert.Null(harness.Store.Token);

        // The padded code is trimmed before sending, as the MFACode check below shows.
        var verify = await harness.Manager.VerifyCodeAsync(" 123456 ");

        Assert.True(verify.IsSucceeded, verify.Message);
        // Sent[1] is the verify POST, and it must echo the challenge token from the login reply.
        var sent = JObject.Parse(harness.Api.Sent[1].Body!);
        Assert.Equal(Harness.MfaToken, (string?)sent["MFAToken"]);
        Assert.Equal("123456", (string?)sent["MFACode"]);
        // Sent[2] fetches user 8's details, authorised with the token from the verify reply, not
        // the login reply.
        Assert.Equal(Harness.Basic("tok-8"), harness.Api.Sent[2].Authorization);
        Assert.Equal("Bob Evans", harness.Manager.GetCurrentFullName());
        Assert.Equal(8, harness.Store.UserId);
        // A successful verification clears the challenge, so it cannot be reused.
        Assert.Null(harness.Manager.GetPendingMfa());
    }

    [Fact]
    public async Task WrongCodeKeepsTheChallengeAndResendAsksForANewCode()
    {
        using var harness = new Harness();
        harness.Api.Reply("POST /v3/platform/user/login/v2", Harness.MfaLogin());
        // A 400 from verify returns the server's message and, as the resend shows, leaves the
        // challenge in place.
        harness.Api.Reply("POST /v3/platform/user/mfa/verify", """{"Message":"The code is not valid."}""", HttpStatusCode.BadRequest);
        harness.Api.Reply("POST /v3/platform/user/mfa/resend", """{"Status":"ok"}""");
        await harness.Manager.LoginAsync("bob@riverside.example", "bob-pass", false);

        var verify = await harness.Manager.VerifyCodeAsync("000000");
        var resend = await harness.Manager.ResendCodeAsync();

        Assert.Equal("The code is not valid.", verify.Message);
        Assert.True(resend.IsSucceeded);
        Assert.Equal("A new code has been sent.", resend.Message);
        // The order of Sent is login, verify, then resend, so Sent[2] proves the resend reused the
        // same challenge token.
        Assert.Equal(Harness.MfaToken, (string?)JObject.Parse(harness.Api.Sent[2].Body!)["MFAToken"]);

        // Reply replaces the earlier route entry, so a 200 reply whose Status is "fail" is treated
        // as a failure and its Message returned.
        harness.Api.Reply("POST /v3/platform/user/mfa/resend", """{"Status":"fail","Message":"This sign-in has expired."}""");
        Assert.Equal("This sign-in has expired.", (await harness.Manager.ResendCodeAsync()).Message);
    }

    [Fact]
    public async Task SignInAgainDropsTheChallengeAndALaterCodeSignInStartsANewOne()
    {
        using var harness = new Harness();
        harness.Api.Reply("POST /v3/platform/user/login/v2", Harness.MfaLogin());
        await harness.Manager.LoginAsync("bob@riverside.example", "bob-pass", false);

        // Dropping the challenge makes both code calls below fail locally.
        harness.Manager.CancelPendingMfa();
        var verify = await harness.Manager.VerifyCodeAsync("123456");
        var resend = await harness.Manager.ResendCodeAsync();

        Assert.Equal("Please sign in again.", verify.Message);
        Assert.False(resend.IsSucceeded);
        // Only the original login request reached the transport, so neither code call sent
        // anything.
        Assert.Single(harness.Api.Sent);

        // A fresh LoginAsync builds a new challenge after the cancelled one.
        var again = await harness.Manager.LoginAsync("bob@riverside.example", "bob-pass", false);
        Assert.True(again.Data.IsMFA);
        Assert.NotNull(harness.Manager.GetPendingMfa());
    }

    /// <summary>
    /// Three refused shapes: a non-empty token beside IsMFA, a short challenge token, and one the
    /// same length as Harness.MfaToken but of different characters. Each should give the same
    /// generic message and store nothing.
    /// </summary>
    [Theory]
    [InlineData("tok-8", null)]
    [InlineData("", "abc")]
    [InlineData("", "gggggggggggggggggggggggggggggggggggggggggggggggggggggggggggggggg")]
    public async Task CodeRepliesThatCarryATokenOrAMalformedChallengeAreRefused(string token, string? mfaToken)
    {
        using var harness = new Harness();
        harness.Api.Reply("POST /v3/platform/user/login/v2", Harness.MfaLogin(token, mfaToken));

        var login = await harness.Manager.LoginAsync("bob@riverside.example", "bob-pass", true);

        Assert.False(login.IsSucceeded);
        Assert.Equal("Sign-in is temporarily unavailable. Please try again.", login.Message);
        Assert.Null(harness.Manager.GetPendingMfa());
        Assert.Null(harness.Store.Token);
    }

    [Fact]
    public async Task RememberedTokenSignsInWithTheStoredValue()
    {
        using var harness = new Harness();
        // The store is seeded directly, so the marker has to be set separately for the token to
        // count.
        harness.Store.RememberUser(7, "dG9rLTc=");
        harness.Store.Marker = true;
        harness.Api.Reply("GET /v3/platform/7", Harness.AliceDetails);

        var result = await harness.Manager.LoginWithTokenAsync();

        Assert.True(result.IsSucceeded);
        // One request only, with no login POST, and the stored text goes after "Basic " without
        // being encoded again.
        Assert.Equal("Basic dG9rLTc=", harness.Api.Sent.Single().Authorization);
        Assert.Equal("alice@northfield.example", harness.Manager.GetCurrentEmail());
    }

    [Fact]
    public async Task RememberedTokenWithoutTheFormatMarkerIsNotUsed()
    {
        using var harness = new Harness();
        harness.Store.RememberUser(7, "dG9rLTc=");

        // Without the marker the remembered token is ignored before any request is made.
        var result = await harness.Manager.LoginWithTokenAsync();

        Assert.False(result.IsSucceeded);
        Assert.Empty(harness.Api.Sent);
    }

    [Fact]
    public async Task RefusedRememberedTokenIsForgotten()
    {
        using var harness = new Harness();
        harness.Store.RememberUser(7, "dG9rLTc=");
        harness.Store.Marker = true;
        harness.Api.Reply("GET /v3/platform/7", """{"Message":"Authorization has been denied for this request."}""", HttpStatusCode.Unauthorized);

        var result = await harness.Manager.LoginWithTokenAsync();

        Assert.Equal("Automatic login failed", result.Message);
        // A 401 on the details fetch makes the manager forget both the token and the user id.
        Assert.Null(harness.Store.Token);
        Assert.Null(harness.Store.UserId);
    }

    [Fact]
    public async Task LogOffClearsTheSessionAndTheRememberedSignIn()
    {
        using var harness = new Harness();
        await harness.SignInAliceAsync(rememberMe: true);

        // Logout clears the in-memory user and the stored credentials together.
        harness.Manager.Logout();

        Assert.Null(harness.Manager.GetUser());
        Assert.Null(harness.Store.Token);
        Assert.Null(harness.Store.UserId);
    }
}
