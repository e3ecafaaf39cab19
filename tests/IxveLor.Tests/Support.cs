/*
 * Supplies the test doubles and wiring for the sign-in and start-up tests. FakeApi sits under
 * ApiClient as its HttpMessageHandler, records every request and answers from routes a test has
 * registered. MemoryCredentialStore keeps the credentials and the format marker in properties that
 * tests can read and set. Harness builds the client, AppManager and EmergencyChecker over both, so
 * tests register replies first, then call the manager, then read Api.Sent in order.
 */
using System.Net;
using System.Text;
using IxveLor.Client;
using IxveLor.Client.Config;
using IxveLor.Common.Helpers;
using IxveLor.Logic;
using Microsoft.Extensions.Options;

namespace IxveLor.Tests;

/// <summary>
/// A request as ApiClient sent it.
/// </summary>
internal sealed record SentRequest(string Method, string PathAndQuery, string? Authorization, string? Body);

/// <summary>
/// The HTTP transport under ApiClient: answers each "METHOD /path" with the reply a test set, as the
/// API would, and keeps what was sent.
/// </summary>
internal sealed class FakeApi : HttpMessageHandler
{
    /// <summary>
    /// Keys have the form "METHOD /path", and a later Reply for the same key replaces the earlier
    /// one. Factories are stored so that each call gets a fresh response object.
    /// </summary>
    private readonly Dictionary<string, Func<HttpResponseMessage>> _replies = new();
    private readonly List<SentRequest> _sent = new();

    public IReadOnlyList<SentRequest> Sent
    {
        // Returns a snapshot copy, so a test holding it does not see later sends.
        get { lock (_sent) return _sent.ToList(); }
    }

    public void Reply(string route, string json, HttpStatusCode status = HttpStatusCode.OK)
    {
        lock (_replies) _replies[route] = () => new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8) };
    }

    public void Throw(string route, Exception exception)
    {
        lock (_replies) _replies[route] = () => throw exception;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is read before the request is recorded, and it is null when the request has no
        // content.
        string? body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        lock (_sent) _sent.Add(new SentRequest(request.Method.Method, request.RequestUri!.PathAndQuery,
            request.Headers.Authorization?.ToString(), body));

        Func<HttpResponseMessage>? reply;
        // Matching uses AbsolutePath, so a query string is recorded in PathAndQuery but ignored
        // when choosing the reply.
        lock (_replies) _replies.TryGetValue($"{request.Method.Method} {request.RequestUri.AbsolutePath}", out reply);
        // An unregistered route gets a 404 with a JSON Message of "Not found".
        HttpResponseMessage response = reply?.Invoke()
            ?? new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent("{\"Message\":\"Not found\"}") };
        // Links the response back to its request, as a real transport does.
        response.RequestMessage = request;
        return response;
    }
}

internal sealed class MemoryCredentialStore : ICredentialStore
{
    public int? UserId { get; set; }
    public string? Token { get; set; }
    public bool Marker { get; set; }
    public Exception? ForgetFailure { get; set; }

    /// <summary>
    /// Sets both values at once but leaves Marker alone, so tests set the marker themselves.
    /// </summary>
    public void RememberUser(int userId, string token) => (UserId, Token) = (userId, token);

    public void ForgetUser()
    {
        // The failure is thrown before anything is cleared, so the stored values survive a failed
        // forget.
        if (ForgetFailure != null) throw ForgetFailure;
        (UserId, Token) = (null, null);
    }

    public string? GetToken() => Token;
    public int? GetUserId() => UserId;
    public bool HasFormatMarker() => Marker;
    public void WriteFormatMarker() => Marker = true;
}

/// <summary>
/// ApiClient, AppManager and EmergencyChecker joined as the program joins them, over a fake transport
/// and an in-memory credential store.
/// </summary>
internal sealed class Harness : IDisposable
{
    public const string AliceLogin = """{"User":{"ID":7,"Token":"tok-7","IsMFA":false,"Username":"alice@northfield.example","FullName":"Alice Carter"}}""";
    public const string AliceDetails = """[{"ID":7,"FullName":"Alice Carter","Email":"alice@northfield.example","Image":null}]""";
    /// <summary>
    /// Sixty-four 'a' characters, used as the default challenge token in MfaLogin.
    /// </summary>
    public static readonly string MfaToken = new('a', 64);

    public FakeApi Api { get; } = new();
    public MemoryCredentialStore Store { get; } = new();
    public ApiClient Client { get; }
    public AppManager Manager { get; }
    public EmergencyChecker Checker { get; }

    public Harness()
    {
        // FakeApi is passed as the handler, so the base URL is only used to build request URIs.
        Client = new ApiClient(Options.Create(new ApiSettings { BaseUrl = "http://api.test/" }), Api);
        Manager = new AppManager(Client, Store);
        Checker = new EmergencyChecker(Client);
    }

    public static string Basic(string token) => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(token));

    /// <summary>
    /// The triple-dollar raw string lets the JSON keep single braces while {{{ }}} interpolates.
    /// The token defaults to empty and the challenge to MfaToken.
    /// </summary>
    public static string MfaLogin(string? token = "", string? mfaToken = null) =>
        $$$"""{"User":{"ID":8,"Token":"{{{token}}}","MFAToken":"{{{mfaToken ?? MfaToken}}}","IsMFA":true,"Username":"bob@riverside.example","FullName":"Bob Evans"}}""";

    public async Task SignInAliceAsync(bool rememberMe = false, string details = AliceDetails)
    {
        Api.Reply("POST /v3/platform/user/login/v2", AliceLogin);
        Api.Reply("GET /v3/platform/7", details);
        var result = await Manager.LoginAsync("alice@northfield.example", "alice-pass", rememberMe);
        // Asserting here means every test that uses this helper starts from a confirmed signed-in
        // state.
        Assert.True(result.IsSucceeded, result.Message);
    }

    /// <summary>
    /// Only the checker is disposed, since the other members need no disposal here.
    /// </summary>
    public void Dispose() => Checker.Dispose();
}
