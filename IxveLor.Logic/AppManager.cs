/*
 * Coordinates sign-in and the calls the UI makes through ApiClient, and turns each API response
 * into a ManagerResult with a success flag, a message and optional data. Sign-in either reaches an
 * authenticated session directly or goes through a pending MFA challenge. LoginAsync stores that
 * challenge in _pendingMfa, and VerifyCodeAsync, ResendCodeAsync, GetPendingMfa and
 * CancelPendingMfa read or clear it. A remembered sign-in is written to the credential store with
 * a format marker, and LoginWithTokenAsync reads both back on a later launch. The remaining
 * methods build a request, await ApiClient and pass the response through HandleApiResponse.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using IxveLor.Client;
using IxveLor.Client.Models;
using IxveLor.Client.Requests;
using IxveLor.Client.Responses;
using IxveLor.Client.Responses.Base;
using IxveLor.Common.Constants;
using IxveLor.Common.Helpers;

namespace IxveLor.Logic
{
    using IxveLor.Logic.Models;

    /// <summary>
    /// The signed-in session itself lives in ApiClient (CurrentUser, ApplySession, Logout); this
    /// class adds only the pending MFA state on top of it.
    /// </summary>
    public class AppManager
    {
        private readonly ApiClient _apiClient;

        /// <summary>
        /// Holds the remembered user ID, token and format marker between launches.
        /// </summary>
        private readonly ICredentialStore _credentialStore;

        // The in-progress MFA challenge - holding the opaque MFA token instead of the partially
        // authenticated token, and re-checks in VerifyCodeAsync/ResendCodeAsync mean a cancelled
        // or superseded sign-in holds nothing.
        private PendingMfaChallenge _pendingMfa;

        /// <summary>
        /// Uses the isolated-storage credential store; the internal overload below lets a different
        /// store be supplied.
        /// </summary>
        public AppManager(ApiClient apiClient)
            : this(apiClient, new IsolatedStorageCredentialStore())
        {
        }

        internal AppManager(ApiClient apiClient, ICredentialStore credentialStore)
        {
            _apiClient = apiClient;
            _credentialStore = credentialStore;
        }

        /// <summary>
        /// Clears state in three places: the pending challenge, the ApiClient session and the
        /// remembered sign-in in the credential store.
        /// </summary>
        public void Logout()
        {
            _pendingMfa = null;
            _apiClient.Logout();
            _credentialStore.ForgetUser();
        }

        /// <summary>
        /// Null when no user is signed in, because CurrentUser is null then.
        /// </summary>
        public string GetCurrentFullName()
        {
            return _apiClient.CurrentUser?.FullName;
        }

        public string GetCurrentEmail()
        {
            return _apiClient.CurrentUser?.Email;
        }

        // Returns MFAApiModel solely to tell the UI whether a code prompt is expected; no
        // credential of any kind is exposed, and the session completes only through
        // VerifyCodeAsync's validated flow.
        public async Task<ManagerResult<MFAApiModel>> LoginAsync(string userName, string password,
            bool rememberMe)
        {
            // Any earlier challenge is dropped first, so a VerifyCodeAsync still awaiting its
            // request sees a different _pendingMfa afterwards and gives up.
            _pendingMfa = null;

            var loginRequest = new LoginApiRequest
            {
                Login = new LoginApiModel { UserName = userName, Password = password, Context = ApplicationConstants.Context }
            };

            var response = await _apiClient.LoginAsync(loginRequest);

            var user = response.Result;

            switch (response.Outcome)
            {
                // Because of the when guard, an Authenticated outcome without a token falls
                // through to the default error branch.
                case LoginOutcome.Authenticated when user?.Token != null:
                    {
                        // Without rememberMe nothing is written, and any credential already stored
                        // is left as it is.
                        if (rememberMe)
                        {
                            PersistCredential(user.Id, user.Token);
                        }

                        // Email here echoes the user name as typed, not a value from the server.
                        return new ManagerResult<MFAApiModel>(new MFAApiModel
                        {
                            IsMFA = false,
                            Email = userName
                        });
                    }

                // Likewise, an MfaRequired outcome without an MFA token ends in the error branch.
                case LoginOutcome.MfaRequired when user?.MfaToken != null:
                    {
                        // The MFA token alone authorises the code prompt
                        _pendingMfa = new PendingMfaChallenge(
                            user.Id,
                            user.MfaToken,
                            !string.IsNullOrWhiteSpace(user.UserName) ? user.UserName : userName ?? "",
                            user.FullName,
                            rememberMe);

                        // DisplayEmail prefers the server's user name, then the typed one, then an
                        // empty string; a blank server name with a typed name of "x" gives "x".
                        return new ManagerResult<MFAApiModel>(new MFAApiModel
                        {
                            IsMFA = true,
                            Email = _pendingMfa.DisplayEmail,
                            FullName = user.FullName
                        });
                    }

                // Covers failed outcomes and the two guarded cases above; the fixed text is used
                // only when the response carries no error message.
                default:
                    return new ManagerResult<MFAApiModel>(false, response.ErrorMessage ?? "ERROR: Username/Password incorrect");
            }
        }

        // Confirms the pending MFA challenge; the session is installed only after the verified
        // token has loaded the user's details (otherwise the user is asked to sign in again).
        public async Task<ManagerResult> VerifyCodeAsync(string code)
        {
            // The challenge is copied to a local so the checks after each await can tell whether
            // it was replaced or cleared meanwhile.
            var pending = _pendingMfa;

            if (pending == null)
            {
                return new ManagerResult(false, "Please sign in again.");
            }

            // code must be non-null, since it is trimmed before it is sent.
            var mfaResponse = await _apiClient.VerifyMfaCodeAsync(pending.MfaToken, code.Trim());

            if (!ReferenceEquals(_pendingMfa, pending))
            {
                // Cancelled or superseded by a fresh sign-in while the request was in flight
                return new ManagerResult(false, "Please sign in again.");
            }

            // A success without a token counts as a failure; _pendingMfa is kept, so the user can
            // enter another code or ask for a new one.
            if (!mfaResponse.IsSucceeded || string.IsNullOrWhiteSpace(mfaResponse.Result))
            {
                return new ManagerResult(false,
                    mfaResponse.ErrorMessage ?? "Verification failed. Please sign in again.");
            }

            var token = mfaResponse.Result;

            // The verified token is passed in explicitly because the session has not been applied
            // yet.
            var userDetails = await _apiClient.GetUserDetailsWithTokenAsync(token, pending.UserId);

            if (!ReferenceEquals(_pendingMfa, pending))
            {
                return new ManagerResult(false, "Please sign in again.");
            }

            // Clearing the challenge here means the user must start a fresh sign-in rather than
            // enter another code.
            if (userDetails == null)
            {
                _pendingMfa = null;

                Serilog.Log.Warning("MFA verified but the user details could not be loaded for user ID {UserId}",
                    pending.UserId);

                return new ManagerResult(false, "Please sign in again.");
            }

            // Cleared before the session is applied, so a second call finds no challenge and
            // cannot verify the same one again.
            _pendingMfa = null;

            _apiClient.ApplySession(token, userDetails);

            // The remember choice made in LoginAsync is honoured here, and the stored token is the
            // verified one, not the MFA token.
            if (pending.RememberMe)
            {
                PersistCredential(pending.UserId, token);
            }

            Serilog.Log.Information("MFA verified for user ID {UserId}", pending.UserId);

            return new ManagerResult();
        }

        /// <summary>
        /// Asks the server to send another code for the same challenge; the challenge is neither
        /// replaced nor cleared.
        /// </summary>
        public async Task<ManagerResult> ResendCodeAsync()
        {
            var pending = _pendingMfa;

            if (pending == null)
            {
                return new ManagerResult(false, "Please sign in again.");
            }

            var resendResponse = await _apiClient.ResendMfaCodeAsync(pending.MfaToken);

            if (!ReferenceEquals(_pendingMfa, pending))
            {
                return new ManagerResult(false, "Please sign in again.");
            }

            // On success the server's text, or an empty string, becomes the message.
            return resendResponse.IsSucceeded
                ? new ManagerResult(true, resendResponse.Result ?? "")
                : new ManagerResult(false,
                    resendResponse.ErrorMessage
                    ?? "Could not send a new code. Please try again, or sign in again.");
        }

        // The destination details of the pending MFA challenge (email and name), for the
        // verification step's heading.
        public PendingMfaInfo GetPendingMfa()
        {
            // Null when no challenge is pending; the MFA token never leaves this class.
            var pending = _pendingMfa;

            return pending != null ? new PendingMfaInfo(pending.DisplayEmail, pending.FullName) : null;
        }

        // Discards any in-progress MFA challenge (and whatever it was holding), so backing out
        // of the verification step leaves the last login state untouched.
        public void CancelPendingMfa()
        {
            _pendingMfa = null;
        }

        // The remembered sign-in lets the next launch restore the session; the marker written
        // alongside records that this entry holds the current credential format.
        private void PersistCredential(int userId, string token)
        {
            // Any exception from the store is caught below, so a failed write never turns a
            // successful login into a failure.
            try
            {
                if (_credentialStore.GetToken() != null && !_credentialStore.HasFormatMarker())
                {
                    // An entry without the format marker predates the current credential
                    // format; replace it rather than replaying it after a restart
                    _credentialStore.ForgetUser();
                }

                // The marker is written first: if RememberUser then throws, a marker without a
                // token is harmless, because LoginWithTokenAsync checks for a token before the
                // marker.
                _credentialStore.WriteFormatMarker();
                // The token is stored as Base64 of its UTF-8 bytes; for example "abc" becomes
                // "YWJj".
                _credentialStore.RememberUser(userId, Convert.ToBase64String(Encoding.UTF8.GetBytes(token)));
            }
            catch (Exception ex)
            {
                // Remembering the sign-in is a convenience; the login itself succeeded
                Serilog.Log.Warning("Could not remember the sign-in ({ErrorType}); the user will sign in again next time",
                    ex.GetType().Name);
            }
        }

        /// <summary>
        /// Restores a remembered session at launch; it needs a non-blank token, a user ID and the
        /// format marker before it calls the API.
        /// </summary>
        public async Task<ManagerResult> LoginWithTokenAsync()
        {
            var token = _credentialStore.GetToken();

            var userId = _credentialStore.GetUserId();

            if (string.IsNullOrWhiteSpace(token) || !userId.HasValue)
            {
                Serilog.Log.Error("Invalid token or user ID for automatic login");

                return new ManagerResult(false, "Invalid token or user ID");
            }

            if (!_credentialStore.HasFormatMarker())
            {
                // An entry without the current format marker predates the current credential
                // format; it is ignored, and replaced by the next remembered sign-in.
                Serilog.Log.Warning("Remembered sign-in has no credential-format marker; not using it");

                return new ManagerResult(false, "Invalid token or user ID");
            }

            var loginWithTokenResponse = await _apiClient.LoginWithTokenAsync(token, userId.Value);

            if (!loginWithTokenResponse.IsSucceeded)
            {
                // A rejected remembered sign-in goes through Logout, which also asks the store to
                // forget it, so it is not offered again.
                Logout();

                return new ManagerResult(false, "Automatic login failed");
            }

            return new ManagerResult();
        }

        public async Task<ManagerResult> DeclareEmergencyAsync(string organisationId, string categoryId,
            LocationModel location)
        {
            // A null location sends a null location ID and null coordinates; the app version is
            // read from the executing assembly.
            var request = new DeclareEmergencyApiRequest
            {
                EmergencyDesktop = new()
                {
                    CategoryId = categoryId,
                    LocationId = location?.Id,
                    Lat = location?.Latitude,
                    Lon = location?.Longitude,
                    AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    DeviceId = ApplicationConstants.DeviceId,
                    WsName = ApplicationConstants.WsName
                },
                OrganisationId = organisationId
            };

            var response = await _apiClient.DeclareEmergencyAsync(request);

            return !response.IsSucceeded ? new ManagerResult(false, response.ErrorMessage) : new ManagerResult();
        }

        public async Task<ManagerResult<EmergencyDetailsApiModel[]>> GetEmergencyDetailsAsync(
            int emergencyId)
        {
            var response = await _apiClient.GetEmergencyDetailsAsync(emergencyId);

            return HandleApiResponse(response);
        }

        public async Task<ManagerResult<OrganizationApiModel[]>> GetOrganizationsAsync()
        {
            var response = await _apiClient.GetOrganizationsAsync();

            return HandleApiResponse(response);
        }

        public async Task<ManagerResult<LocationApiModel[]>> GetLocationsAsync(string organisationId)
        {
            var request = new GetLocationsApiRequest { OrganisationId = organisationId };

            var response = await _apiClient.GetLocationsAsync(request);

            return HandleApiResponse(response);
        }

        public async Task<ManagerResult<CategoryApiModel[]>> GetCategoriesAsync(string organisationId)
        {
            var request = new GetCategoriesApiRequest { OrganisationId = organisationId };

            var response = await _apiClient.GetCategoriesAsync(request);

            return HandleApiResponse(response);
        }

        public async Task<ManagerResult> PostFeedbackAsync(string comments)
        {
            // Device details are gathered through DeviceHelper at call time and sent along with
            // the comments.
            var postFeedbackApiRequest = new PostFeedbackApiRequest
            {
                UserFeedback = new()
                {
                    Comments = comments,
                    AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    DeviceName = DeviceHelper.GetDeviceName(),
                    DeviceMake = DeviceHelper.GetDeviceMake(),
                    DeviceModel = DeviceHelper.GetDeviceModel(),
                    DeviceOsVersion = DeviceHelper.GetDeviceOsVersion(),
                    DeviceMac = DeviceHelper.GetDeviceMac(),
                    DeviceIpAddress = DeviceHelper.GetDeviceIpAddress()
                }
            };

            var response = await _apiClient.PostFeedbackAsync(postFeedbackApiRequest);

            // The response data is dropped here, because the method returns the non-generic
            // ManagerResult.
            return HandleApiResponse(response);
        }

        public async Task<ManagerResult<string>> ChangePasswordAsync(string newPassword, string oldPassword)
        {
            var changePasswordApiRequest = new ChangePasswordApiRequest
            {
                UserCredentials = new()
                {
                    NewPassword = newPassword,
                    OldPassword = oldPassword
                }
            };

            var response = await _apiClient.ChangePasswordAsync(changePasswordApiRequest);

            return HandleApiResponse(response);
        }

        /// <summary>
        /// Null means there is no usable image, whether none is set or it fails to decode.
        /// </summary>
        public byte[] GetUserImage()
        {
            var image = _apiClient.CurrentUser?.Image;

            if (string.IsNullOrWhiteSpace(image))
            {
                return null;
            }

            try
            {
                return Convert.FromBase64String(image);
            }
            catch (FormatException exception)
            {
                // A profile image that is not valid Base64 should not take down the UI;
                // it falls back to the placeholder image
                Serilog.Log.Warning(exception, "User profile image is not valid Base64 ({Length} characters); showing the placeholder",
                    image.Length);

                return null;
            }
        }

        /// <summary>
        /// Null when no session has been applied.
        /// </summary>
        public UserDetailsApiModel GetUser()
        {
            return _apiClient.CurrentUser;
        }

        /// <summary>
        /// Success puts Result into Data with an empty message; failure carries only the error
        /// message and leaves Data at its default.
        /// </summary>
        private static ManagerResult<T> HandleApiResponse<T>(BaseApiResponse<T> apiResponse)
        {
            return apiResponse.IsSucceeded
                ? new ManagerResult<T>(apiResponse.Result)
                : new ManagerResult<T>(false, apiResponse.ErrorMessage);
        }
    }
}
