using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;
using IxveLor.Client.Config;
using IxveLor.Client.Models;
using IxveLor.Client.Requests;
using IxveLor.Client.Responses;
using IxveLor.Client.Responses.Base;
using IxveLor.Common.Extensions;
using IxveLor.Common.Helpers;

namespace IxveLor.Client;

/// <summary>
/// Client of the STOP-iT API.
/// </summary>
public class ApiClient
{
    /// <summary>
    /// Occurs when connection to API is lost (reads timeout after request).
    /// </summary>
    public event Action? ConnectionLost;

    /// <summary>
    /// Occurs when connection to API is established (gets response after request).
    /// </summary>
    public event Action? ConnectionEstablished;

    /// <summary>
    /// Status of an accepted MFA code resend.
    /// </summary>
    private const string MfaResendOkStatus = "ok";

    /// <summary>
    /// Status of a refused MFA code resend.
    /// </summary>
    private const string MfaResendFailStatus = "fail";

    /// <summary>
    /// Message shown when the server accepted a resend without a message of its own.
    /// </summary>
    private const string MfaResendSentMessage = "A new code has been sent.";

    /// <summary>
    /// Length of a well-formed MFA token.
    /// </summary>
    private const int MfaTokenLength = 64;

    /// <summary>
    /// HTTP client.
    /// </summary>
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Flag that indicates if connection to API is established.
    /// </summary>
    private bool _isConnectionEstablished;

    /// <summary>
    /// The state of currently logged in user.
    /// </summary>
    public UserDetailsApiModel? CurrentUser { get; private set; }

    /// <param name="apiSettings">API settings.</param>
    public ApiClient(IOptions<ApiSettings> apiSettings)
        : this(apiSettings, new HttpClientHandler())
    {
    }

    /// <param name="apiSettings">API settings.</param>
    /// <param name="handler">HTTP transport.</param>
    internal ApiClient(IOptions<ApiSettings> apiSettings, HttpMessageHandler handler)
    {
        // The handler is owned by this client from here on; the constructor taking only settings
        // always supplies a fresh one.
        _httpClient = new HttpClient(handler);
        _httpClient.BaseAddress = new Uri(apiSettings.Value.BaseUrl);

        // Identify the client to the API.
        string userAgent = ClientUserAgent.Current;
        // TryParseAdd returns false instead of throwing when the value is not a valid User-Agent,
        // so a bad version string only loses the header and never stops construction.
        if (_httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(userAgent))
        {
            Log.Information("API User-Agent: {UserAgent}", userAgent);
        }
        else
        {
            Log.Warning("Could not set the API User-Agent header");
        }

        // Starts as established so the first failure raises ConnectionLost and the first reply
        // after construction raises nothing.
        _isConnectionEstablished = true;
    }

    #region Users

    /// <summary>
    /// Sends login request to the API.
    /// A successful reply contains the app token — it is stored and sent as Basic
    /// authorization on every following request. A reply may instead demand MFA.
    /// </summary>
    /// <param name="request">Login request.</param>
    /// <returns>Login response.</returns>
    public async Task<LoginApiResponse> LoginAsync(LoginApiRequest request)
    {
        // A login always starts without a session; a stale header would otherwise be sent along
        // with the credentials and left in place if this login fails.
        if (_httpClient.DefaultRequestHeaders.Authorization != null)
        {
            // Drop any previously stored token.
            Logout();
        }

        // okOnly is false, so any 2xx status counts as a reply worth reading for a user.
        var response = await SendPostAsync<LoginV2ApiResponseBody>(
            "v3/platform/user/login/v2",
            request,
            okOnly: false
        );
        LoginV2UserApiModel? user = response.Result?.User;

        // A success status with no User in the body is treated the same as wrong credentials.
        if (!response.IsSucceeded || user == null)
        {
            return LoginResponse(LoginOutcome.Failed,
                error: response.ErrorMessage ?? "ERROR: Username/Password incorrect");
        }

        // Either signal alone, the flag or a non-empty challenge token, sends the reply down the
        // MFA path.
        if (user.IsMFA || !string.IsNullOrEmpty(user.MfaToken))
        {
            // An MFA reply is accepted only when it carries no app token and a 64-hex-digit
            // challenge token; a reply with both, or with a malformed challenge, never starts a
            // session.
            if (string.IsNullOrEmpty(user.Token) && IsWellFormedMfaToken(user.MfaToken))
            {
                Log.Information("MFA required for user ID {UserId}", user.Id);
                return LoginResponse(LoginOutcome.MfaRequired, user: user);
            }

            Log.Warning("MFA login response not in the NOTIFY-1467 shape for user ID {UserId}; refusing", user.Id);
            return LoginResponse(LoginOutcome.Failed,
                error: "Sign-in is temporarily unavailable. Please try again.");
        }

        // Reached only when MFA was not signalled, so an empty token here means no usable session.
        if (string.IsNullOrEmpty(user.Token))
        {
            return LoginResponse(LoginOutcome.Failed, error: "ERROR: Username/Password incorrect");
        }

        // The token is set before the user refresh because that request relies on the default
        // header.
        _httpClient.DefaultRequestHeaders.Authorization = BasicAuthorization(user.Token);

        await RefreshUserAsync(new GetUserDetailsApiRequest
        {
            Make = DeviceHelper.GetDeviceMake(),
            Model = DeviceHelper.GetDeviceModel()
        }, user.Id);

        // Without the user's details there is no usable session, so a failed refresh is a failed
        // login and the token is dropped.
        if (CurrentUser == null)
        {
            Logout();
            return LoginResponse(LoginOutcome.Failed, error: "Sign-in is temporarily unavailable. Please try again.");
        }

        return LoginResponse(LoginOutcome.Authenticated, user: user);
    }

    /// <summary>
    /// Sends the user's emailed MFA code with the challenge token to the API.
    /// On success the API reply is expected to contain an app token.
    /// </summary>
    /// <param name="mfaToken">Response token returned by <see cref="LoginAsync"/> with a challenge.</param>
    /// <param name="code">The code the user received by e-mail.</param>
    /// <returns>The app token to establish a session with.</returns>
    public async Task<BaseApiResponse<string>> VerifyMfaCodeAsync(string mfaToken, string code)
    {
        // A set header would also go on this request as a session token, so the call is refused
        // until Logout clears it.
        if (_httpClient.DefaultRequestHeaders.Authorization != null)
        {
            // The verify endpoint takes the challenge token, never a session token.
            Log.Warning("MFA verify refused: an Authorization header is already set");
            return BaseApiResponse<string>.Failed("Verification failed. Please sign in again.");
        }

        var response = await SendPostAsync<MfaVerifyApiModel>(
            "v3/platform/user/mfa/verify",
            new VerifyMfaApiRequest { MfaToken = mfaToken, Code = code },
            okOnly: false
        );

        if (!response.IsSucceeded)
        {
            return BaseApiResponse<string>.Failed(string.IsNullOrWhiteSpace(response.ErrorMessage)
                ? "Verification failed. Please sign in again."
                : response.ErrorMessage);
        }

        // A success status alone is not enough; without a token there is nothing to build a
        // session from.
        string? token = response.Result?.Token;
        if (string.IsNullOrWhiteSpace(token))
        {
            Log.Warning("MFA verify succeeded without an app token; refusing");
            return BaseApiResponse<string>.Failed("Verification failed. Please sign in again.");
        }

        return BaseApiResponse<string>.Succeeded(token);
    }

    /// <summary>
    /// Asks the API to email a fresh MFA code for the login that started with a challenge token.
    /// </summary>
    /// <param name="mfaToken">Response token returned by <see cref="LoginAsync"/> with a challenge.</param>
    /// <returns>Whether a new code was sent.</returns>
    public async Task<BaseApiResponse<string>> ResendMfaCodeAsync(string mfaToken)
    {
        // Same rule as verify: only the challenge token may accompany this call.
        if (_httpClient.DefaultRequestHeaders.Authorization != null)
        {
            // The resend endpoint takes the challenge token, never a session token.
            Log.Warning("MFA code resend refused: an Authorization header is already set");
            return BaseApiResponse<string>.Failed("Could not send a new code. Please try again, or sign in again.");
        }

        // okOnly is true, so only HTTP 200 is read as an answer; any other 2xx falls through to
        // the generic failure.
        var response = await SendPostAsync<MfaResendApiModel>(
            "v3/platform/user/mfa/resend",
            new ResendMfaApiRequest { MfaToken = mfaToken },
            okOnly: true
        );

        // A failed request or an unreadable body both leave answer null and end in the generic
        // failure at the bottom.
        MfaResendApiModel? answer = response.IsSucceeded ? response.Result : null;

        // Status is compared by exact, case-sensitive match; any other value counts as no valid
        // answer.
        if (answer != null && answer.Status == MfaResendOkStatus)
        {
            Log.Information("MFA code resend accepted");
            return BaseApiResponse<string>.Succeeded(
                string.IsNullOrWhiteSpace(answer.Message) ? MfaResendSentMessage : answer.Message);
        }

        if (answer != null && answer.Status == MfaResendFailStatus)
        {
            Log.Information("MFA code resend refused by the server");
            return BaseApiResponse<string>.Failed(
                string.IsNullOrWhiteSpace(answer.Message)
                    ? "Could not send a new code. Please try again, or sign in again."
                    : answer.Message);
        }

        Log.Warning("MFA code resend failed: no valid answer from the server");
        return BaseApiResponse<string>.Failed("Could not send a new code. Please try again, or sign in again.");
    }

    /// <summary>
    /// Sends request for user details to the API using an already-issued app token.
    /// Returns null when the details are absent or the token is no longer accepted.
    /// </summary>
    /// <param name="token">App token.</param>
    /// <param name="userId">User ID.</param>
    /// <returns>User details.</returns>
    public async Task<UserDetailsApiModel?> GetUserDetailsWithTokenAsync(string token, int userId)
    {
        // Make and Model are placed in the URL as they are, without escaping.
        string url = $"v3/platform/{userId}" +
            $"?make={DeviceHelper.GetDeviceMake()}" +
            $"&Model={DeviceHelper.GetDeviceModel()}";

        // The token goes on this one request only, so it neither needs nor changes the session
        // held by the default header.
        var response = await SendGetAsync<UserDetailsApiModel[]>(url, BasicAuthorization(token));
        // Only the first element is used; an empty array or a failed request yields null.
        return response.IsSucceeded && response.Result?.Length > 0
            ? response.Result[0]
            : null;
    }

    /// <summary>
    /// Establishes a session from an already-issued app token.
    /// </summary>
    /// <param name="token">App token, sent as <c>Authorization: Basic</c>.</param>
    /// <param name="user">The corresponding user, as resolved by the caller.</param>
    public void ApplySession(string token, UserDetailsApiModel user)
    {
        // Unlike LoginWithTokenAsync, the token is Base64-encoded here and no request is made; the
        // caller vouches for the user.
        _httpClient.DefaultRequestHeaders.Authorization = BasicAuthorization(token);
        CurrentUser = user;
    }

    /// <summary>
    /// Sends request to the API to login with token and save the
    /// resulting user in the CurrentUser variable.
    /// </summary>
    /// <param name="token">App token.</param>
    /// <param name="userId">User ID.</param>
    /// <returns>Login response.</returns>
    public async Task<BaseApiResponse> LoginWithTokenAsync(string token, int userId)
    {
        Log.Information("Attempting automatic login with token for user ID {UserId}", userId);

        // The token is placed in the header as given, with no Base64 step, unlike
        // BasicAuthorization: the remembered token is stored already Base64-encoded.
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", token);
        CurrentUser = null;

        await RefreshUserAsync(new GetUserDetailsApiRequest
        {
            Make = DeviceHelper.GetDeviceMake(),
            Model = DeviceHelper.GetDeviceModel()
        }, userId);
        // Success depends only on CurrentUser, which was cleared above, so only this user's
        // details count.
        var response = CurrentUser != null
            ? BaseApiResponse.Succeeded()
            : BaseApiResponse.Failed("Automatic login failed");

        Log.Information("Automatic login {Status} for user ID {UserId}",
            response.IsSucceeded ? "succeeded" : "failed", userId);

        return response;
    }

    #endregion

    /// <summary>
    /// Sends request to the API to get the categories.
    /// </summary>
    /// <param name="request">Get categories request.</param>
    /// <returns>Categories response.</returns>
    public async Task<GetCategoriesApiResponse> GetCategoriesAsync(GetCategoriesApiRequest request)
    {
        string url = "v3/org/" + request.OrganisationId + "/emergency/categories";
        var response = await SendGetAsync<CategoryApiModel[]>(url);
        return ConvertResponse<GetCategoriesApiResponse, CategoryApiModel[]>(response);
    }

    /// <summary>
    /// Sends request to the API to get the emergencies.
    /// </summary>
    /// <returns>Emergencies response.</returns>
    public async Task<GetEmergenciesApiResponse> GetEmergenciesAsync()
    {
        // All calls below dereference CurrentUser and throw NullReferenceException when no user is
        // signed in.
        string url = $"v3/platform/{CurrentUser!.Id}/emergency-list";
        var response = await SendGetAsync<EmergencyApiModel[]>(url);
        return ConvertResponse<GetEmergenciesApiResponse, EmergencyApiModel[]>(response);
    }

    /// <summary>
    /// Sends request to the API to get the details for an emergency.
    /// </summary>
    /// <param name="emergencyId">Emergency ID.</param>
    /// <returns>Emergency details response.</returns>
    public async Task<GetEmergencyDetailsApiResponse> GetEmergencyDetailsAsync(int emergencyId)
    {
        // The organisation segment is fixed here rather than taken from the request.
        string url = $"v3/org/3219/emergency/stream?userid={CurrentUser!.Id}&eid={emergencyId}";
        var response = await SendGetAsync<EmergencyDetailsApiModel[]>(url);
        return ConvertResponse<GetEmergencyDetailsApiResponse, EmergencyDetailsApiModel[]>(response);
    }

    /// <summary>
    /// Sends request to the API to get the organizations.
    /// </summary>
    /// <returns>Organizations response.</returns>
    public async Task<GetOrganisationsApiResponse> GetOrganizationsAsync()
    {
        // The empty All parameter is sent as part of the query string.
        string url = $"v3/platform/{CurrentUser!.Id}/org-list?All=";
        var response = await SendGetAsync<OrganizationApiModel[]>(url);
        return ConvertResponse<GetOrganisationsApiResponse, OrganizationApiModel[]>(response);
    }

    /// <summary>
    /// Sends declare emergency request to the API.
    /// </summary>
    /// <param name="request">Declare emergency request.</param>
    /// <returns>Declare emergency response.</returns>
    public async Task<DeclareEmergencyApiResponse> DeclareEmergencyAsync(DeclareEmergencyApiRequest request)
    {
        // The declared emergency is always attributed to the signed-in user, overwriting whatever
        // the caller set.
        request.EmergencyDesktop.UserId = CurrentUser!.Id;
        string url = "v3/org/" + request.OrganisationId + "/emergency?desktop&type=unmanaged";
        var response = await SendPostAsync<string>(url, request);
        return ConvertResponse<DeclareEmergencyApiResponse, string>(response);
    }

    /// <summary>
    /// Sends request to the API to get the locations.
    /// </summary>
    /// <param name="request">Get locations request.</param>
    /// <returns>Locations response.</returns>
    public async Task<GetLocationsApiResponse> GetLocationsAsync(GetLocationsApiRequest request)
    {
        string url = $"v3/org/{request.OrganisationId}/locations?user={CurrentUser!.Id}";
        var response = await SendGetAsync<LocationApiModel[]>(url);
        return ConvertResponse<GetLocationsApiResponse, LocationApiModel[]>(response);
    }

    /// <summary>
    /// Sends a request to change the password of the current user.
    /// The API answers a wrong existing password with a success status and an error text,
    /// which is turned into a failed response.
    /// </summary>
    /// <param name="request">Change password request.</param>
    /// <returns>Change password response.</returns>
    public async Task<ChangePasswordApiResponse> ChangePasswordAsync(ChangePasswordApiRequest request)
    {
        string url = $"v3/platform/{CurrentUser!.Id}/password";
        var response = await SendPutAsync<string>(url, request);

        if (!response.IsSucceeded)
        {
            return ConvertResponse<ChangePasswordApiResponse, string>(response);
        }

        // The wrong-password reply arrives with a success status, so only this exact text is
        // turned into a failure; any other text passes as success.
        return response.Result == "ERROR: Existing Password is incorrect"
            ? ConvertResponse<ChangePasswordApiResponse, string>(BaseApiResponse<string>.Failed(response.Result))
            : ConvertResponse<ChangePasswordApiResponse, string>(response);
    }

    /// <summary>
    /// Sends request to the API to post feedback.
    /// </summary>
    /// <param name="request">Post feedback request.</param>
    /// <returns>Post feedback response.</returns>
    public async Task<PostFeedbackApiResponse> PostFeedbackAsync(PostFeedbackApiRequest request)
    {
        request.UserFeedback.UserId = CurrentUser!.Id;
        var response = await SendPostAsync<string>("v3/platform/feedback", request);
        return ConvertResponse<PostFeedbackApiResponse, string>(response);
    }

    /// <summary>
    /// Clears session to logout current user.
    /// </summary>
    public void Logout()
    {
        _httpClient.DefaultRequestHeaders.Authorization = null;
        CurrentUser = null;
    }

    /// <summary>
    /// Sends request for user details to the API and updates <see cref="CurrentUser"/>.
    /// </summary>
    /// <param name="request">Device details sent with the request.</param>
    /// <param name="userId">User ID whose details to fetch.</param>
    private async Task RefreshUserAsync(GetUserDetailsApiRequest request, int userId)
    {
        string url = $"v3/platform/{userId}" +
            $"?make={request.Make}" +
            $"&Model={request.Model}";

        var response = await SendGetAsync<UserDetailsApiModel[]>(url);
        // On failure CurrentUser keeps its previous value rather than being cleared.
        if (response.IsSucceeded)
        {
            // An empty or null array sets CurrentUser to null even though the request succeeded.
            CurrentUser = response.Result?.FirstOrDefault();
        }

        // The converted response is discarded; callers learn the outcome only through CurrentUser.
        ConvertResponse<GetUserDetailsApiResponse, UserDetailsApiModel[]>(response);
    }

    /// <summary>
    /// Sends GET API request and handles the response.
    /// </summary>
    /// <typeparam name="TResult">Request result type.</typeparam>
    /// <param name="url">Request URL.</param>
    /// <param name="authorization">Overrides the session authorization for this request.</param>
    /// <returns>The API response.</returns>
    private async Task<BaseApiResponse<TResult>>
        SendGetAsync<TResult>(string url, AuthenticationHeaderValue? authorization = null)
    {
        Log.Information("Sending GET request to \"{Url}\"", url);

        try
        {
            HttpResponseMessage responseMessage;
            if (authorization == null)
            {
                responseMessage = await _httpClient.GetAsync(url);
            }
            else
            {
                // Overrides the client-level default header for this request only.
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, url);
                requestMessage.Headers.Authorization = authorization;
                responseMessage = await _httpClient.SendAsync(requestMessage);
            }

            return await HandleResponseMessageAsync<TResult>(responseMessage);
        }
        catch (Exception exception)
        {
            return HandleRequestException<TResult>(exception);
        }
    }

    /// <summary>
    /// Sends POST API request and handles the response.
    /// </summary>
    /// <typeparam name="TResult">Request result type.</typeparam>
    /// <param name="url">Request URL.</param>
    /// <param name="request">Request object.</param>
    /// <param name="okOnly">Count only "HTTP 200 OK" status codes as success.</param>
    /// <returns>The API response.</returns>
    private async Task<BaseApiResponse<TResult>> SendPostAsync<TResult>(
        string url,
        object? request,
        bool okOnly = false)
    {
        // Serialization happens outside the try, so a serializer exception reaches the caller
        // instead of becoming a failed response.
        var stringContent = new StringContent(JsonConvert.SerializeObject(request),
            Encoding.UTF8, "application/json");

        Log.Information("Sending POST request to \"{Url}\"", url);

        try
        {
            HttpResponseMessage responseMessage = await _httpClient.PostAsync(url, stringContent);
            return await HandleResponseMessageAsync<TResult>(responseMessage, okOnly);
        }
        catch (Exception exception)
        {
            return HandleRequestException<TResult>(exception);
        }
    }

    /// <summary>
    /// Sends PUT API request and handles the response.
    /// </summary>
    /// <typeparam name="TResult">Request result type.</typeparam>
    /// <param name="url">Request URL.</param>
    /// <param name="request">Request object.</param>
    /// <returns>The API response.</returns>
    private async Task<BaseApiResponse<TResult>>
        SendPutAsync<TResult>(string url, object request)
    {
        var stringContent = new StringContent(JsonConvert.SerializeObject(request),
            Encoding.UTF8, "application/json");

        Log.Information("Sending PUT request to \"{Url}\"", url);

        try
        {
            HttpResponseMessage responseMessage = await _httpClient.PutAsync(url, stringContent);
            return await HandleResponseMessageAsync<TResult>(responseMessage);
        }
        catch (Exception exception)
        {
            return HandleRequestException<TResult>(exception);
        }
    }

    /// <summary>
    /// Handles received API response.
    /// </summary>
    /// <typeparam name="TResult">Request result type.</typeparam>
    /// <param name="response">Response message.</param>
    /// <param name="okOnly">Count only "HTTP 200 OK" status codes as success.</param>
    /// <returns>The API response.</returns>
    private async Task<BaseApiResponse<TResult>>
        HandleResponseMessageAsync<TResult>(HttpResponseMessage response, bool okOnly = false)
    {
        // Any HTTP reply, including an error status, proves the server is reachable.
        OnConnectionEstablished();

        string responseContent = await response.Content.ReadAsStringAsync();

        Log.Information(
            "Response from {Method} {Url}: [{StatusCode}]{ReasonPhrase}",
            response.RequestMessage?.Method,
            response.RequestMessage?.RequestUri,
            (int)response.StatusCode,
            response.IsSuccessStatusCode ? "" : " " + response.ReasonPhrase
        );

        if (okOnly ? response.StatusCode == HttpStatusCode.OK : response.IsSuccessStatusCode)
        {
            // An unparsable body still yields success, with a default result.
            TResult? result = JsonHelper.TryDeserializeObject<TResult>(responseContent);
            return BaseApiResponse<TResult>.Succeeded(result);
        }

        // The message may be null when the body is JSON without a Message field.
        return BaseApiResponse<TResult>.Failed(GetErrorMessage(responseContent));
    }

    /// <summary>
    /// Handles exception thrown during API request.
    /// </summary>
    /// <typeparam name="TResult">Request result type.</typeparam>
    /// <param name="exception">Exception.</param>
    /// <returns>The API response.</returns>
    private BaseApiResponse<TResult> HandleRequestException<TResult>(Exception exception)
    {
        Log.Warning(exception, "Request exception occured");

        // Only socket failures mark the connection lost; other exceptions leave the state
        // unchanged.
        if (exception.IsSocketException())
        {
            OnConnectionLost();
        }

        return BaseApiResponse<TResult>.Failed(exception.Message);
    }

    /// <summary>
    /// Gets error message from the error response string.
    /// </summary>
    /// <param name="errorStringObject">Error response string.</param>
    /// <returns>Error message.</returns>
    private static string? GetErrorMessage(string errorStringObject)
    {
        try
        {
            // A JSON body without Message, or the literal null, gives null rather than the raw
            // text.
            return JsonConvert.DeserializeObject<ErrorApiModel>(errorStringObject)?.Message;
        }
        catch (JsonReaderException)
        {
            // Non-JSON bodies are returned verbatim as the error message.
            return errorStringObject;
        }
        catch (JsonSerializationException)
        {
            return errorStringObject;
        }
    }

    /// <summary>
    /// Builds a login response with its outcome.
    /// </summary>
    private static LoginApiResponse LoginResponse(
        LoginOutcome outcome,
        LoginV2UserApiModel? user = null,
        string? error = null)
    {
        // MfaRequired counts as succeeded so the challenge user travels in Result.
        bool succeeded = outcome != LoginOutcome.Failed;

        return new LoginApiResponse
        {
            Outcome = outcome,
            IsSucceeded = succeeded,
            Result = succeeded ? user : null,
            ErrorMessage = succeeded ? null : error
        };
    }

    /// <summary>
    /// A well-formed MFA token is 64 hex digits.
    /// </summary>
    private static bool IsWellFormedMfaToken(string? mfaToken)
    {
        // char.IsAsciiHexDigit accepts both cases, so 64 characters of 0-9, a-f or A-F pass.
        return mfaToken != null && mfaToken.Length == MfaTokenLength && mfaToken.All(char.IsAsciiHexDigit);
    }

    /// <summary>
    /// Builds the Basic authorization header from the app token.
    /// </summary>
    private static AuthenticationHeaderValue BasicAuthorization(string token)
    {
        // Basic scheme with the UTF-8 token Base64-encoded; for example, token "abc" is sent as
        // "YWJj".
        return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(token)));
    }

    /// <summary>
    /// Converts response to another-generic-parametrized response type.
    /// </summary>
    private static TResponse ConvertResponse<TResponse, TResult>(BaseApiResponse<TResult> response)
        where TResponse : BaseApiResponse<TResult>, new()
    {
        return new TResponse
        {
            IsSucceeded = response.IsSucceeded,
            Result = response.Result,
            ErrorMessage = response.ErrorMessage
        };
    }

    /// <summary>
    /// Event handler for lost connection.
    /// </summary>
    private void OnConnectionLost()
    {
        // Repeated failures while already down raise ConnectionLost only once.
        if (!_isConnectionEstablished)
        {
            return;
        }

        _isConnectionEstablished = false;
        ConnectionLost?.Invoke();
    }

    /// <summary>
    /// Event handler for restored connection.
    /// </summary>
    private void OnConnectionEstablished()
    {
        // ConnectionEstablished is raised only on the transition from lost to established.
        if (_isConnectionEstablished)
        {
            return;
        }

        _isConnectionEstablished = true;
        ConnectionEstablished?.Invoke();
    }
}
