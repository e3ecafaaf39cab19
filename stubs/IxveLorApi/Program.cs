// A stand-in for the service's API, which cannot be had here: it serves the calls ApiClient makes,
// from the organisations and users in seed.json, and keeps sessions, codes and emergencies in
// memory while it runs. Codes that the service would e-mail are printed on the console.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

// Answers the client's HTTP calls from the seed data and three in-memory tables: a sign-in makes a
// random hex session token or, for a user with IsMFA set, a challenge holding a six-digit code;
// each protected call Base64-decodes the Basic header back to a session token to find its user; a
// declared emergency stays in its organisation members' list until the DELETE endpoint marks it
// resolved.
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
// Names go on the wire as written, as the client's [JsonProperty] names expect.
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")))!;
var sessions = new ConcurrentDictionary<string, SeedUser>();
var challenges = new ConcurrentDictionary<string, Challenge>();
var emergencies = new List<Emergency>();

SeedUser? SessionUser(HttpRequest request)
{
    string header = request.Headers.Authorization.ToString();
    if (!header.StartsWith("Basic ", StringComparison.Ordinal))
    {
        return null;
    }

    try
    {
        string token = Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..].Trim()));
        return sessions.GetValueOrDefault(token);
    }
    catch (FormatException)
    {
        return null;
    }
}

// The signed-in user's organisation with that ID, or null.
SeedOrganisation? MemberOrganisation(SeedUser user, string orgId) =>
    user.Organisations.Contains(orgId) ? seed.Organisations.FirstOrDefault(o => o.ID == orgId) : null;

string NewSession(SeedUser user)
{
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    sessions[token] = user;
    return token;
}

string SendCode(SeedUser user)
{
    string code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
    Console.WriteLine($"E-mail to {user.Email}: your verification code is {code}");
    return code;
}

IResult Error(int status, string message) => Results.Json(new { Message = message }, statusCode: status);

IResult Unauthorized() => Error(StatusCodes.Status401Unauthorized, "Authorization has been denied for this request.");

// One list of an organisation the signed-in user belongs to.
IResult OrganisationList(HttpRequest request, string orgId, Func<SeedOrganisation, object> list)
{
    SeedUser? user = SessionUser(request);
    if (user == null)
    {
        return Unauthorized();
    }

    SeedOrganisation? organisation = MemberOrganisation(user, orgId);
    return organisation == null
        ? Error(StatusCodes.Status404NotFound, "Organisation not found.")
        : Results.Ok(list(organisation));
}

app.MapPost("v3/platform/user/login/v2", (LoginRequest body) =>
{
    SeedUser? user = seed.Users.FirstOrDefault(u =>
        string.Equals(u.Username, body.oLogin?.Username, StringComparison.OrdinalIgnoreCase)
        && u.Password == body.oLogin?.Password);
    if (user == null)
    {
        return Error(StatusCodes.Status401Unauthorized, "ERROR: Username/Password incorrect");
    }

    if (!user.IsMFA)
    {
        return Results.Ok(new { User = new { user.ID, Token = NewSession(user), IsMFA = false, user.Username, user.FullName } });
    }

    string mfaToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    challenges[mfaToken] = new Challenge(user, SendCode(user));
    return Results.Ok(new { User = new { user.ID, Token = "", MFAToken = mfaToken, IsMFA = true, user.Username, user.FullName } });
});

app.MapPost("v3/platform/user/mfa/verify", (MfaRequest body) =>
{
    if (body.MFAToken == null || !challenges.TryGetValue(body.MFAToken, out Challenge? challenge) || challenge.Code != body.MFACode)
    {
        return Error(StatusCodes.Status400BadRequest, "The code is not valid. Check it and try again.");
    }

    challenges.TryRemove(body.MFAToken, out _);
    return Results.Ok(new { Token = NewSession(challenge.User) });
});

app.MapPost("v3/platform/user/mfa/resend", (MfaRequest body) =>
{
    if (body.MFAToken == null || !challenges.TryGetValue(body.MFAToken, out Challenge? challenge))
    {
        return Results.Ok(new { Status = "fail", Message = "This sign-in has expired. Please sign in again." });
    }

    challenges[body.MFAToken] = challenge with { Code = SendCode(challenge.User) };
    return Results.Ok(new { Status = "ok", Message = $"A new code has been sent to {challenge.User.Email}." });
});

app.MapGet("v3/platform/{userId:int}", (int userId, HttpRequest request) =>
{
    SeedUser? user = SessionUser(request);
    return user?.ID != userId
        ? Unauthorized()
        : Results.Ok(new[] { new { user.ID, user.FullName, user.Email, user.Image } });
});

app.MapGet("v3/platform/{userId:int}/org-list", (int userId, HttpRequest request) =>
{
    SeedUser? user = SessionUser(request);
    return user?.ID != userId
        ? Unauthorized()
        : Results.Ok(seed.Organisations.Where(o => user.Organisations.Contains(o.ID)).Select(o => new { o.ID, o.Name }));
});

app.MapGet("v3/org/{orgId}/locations", (string orgId, HttpRequest request) =>
    OrganisationList(request, orgId, organisation => organisation.Locations));

app.MapGet("v3/org/{orgId}/emergency/categories", (string orgId, HttpRequest request) =>
    OrganisationList(request, orgId, organisation => organisation.Categories));

app.MapPost("v3/org/{orgId}/emergency", (string orgId, DeclareRequest body, HttpRequest request) =>
{
    SeedUser? user = SessionUser(request);
    if (user == null)
    {
        return Unauthorized();
    }

    SeedOrganisation? organisation = MemberOrganisation(user, orgId);
    DeclareBody? declaration = body.oEmergencyDesktop;
    SeedLocation? location = organisation?.Locations.FirstOrDefault(l => l.ID == declaration?.Location);
    if (organisation == null || declaration == null || location == null)
    {
        return Error(StatusCodes.Status400BadRequest, "Unknown organisation or location.");
    }

    string category = organisation.Categories.FirstOrDefault(c => c.ID == declaration.Category)?.Name ?? "Emergency";
    lock (emergencies)
    {
        var emergency = new Emergency(emergencies.Count + 1, organisation, category, location, user, declaration, DateTime.Now);
        emergencies.Add(emergency);
        Console.WriteLine($"Emergency {emergency.Id} declared: {category} at {location.LocaName}, {organisation.Name}, by {user.FullName}");
        return Results.Ok($"Emergency {emergency.Id} declared.");
    }
});

app.MapGet("v3/platform/{userId:int}/emergency-list", (int userId, HttpRequest request) =>
{
    SeedUser? user = SessionUser(request);
    if (user?.ID != userId)
    {
        return Unauthorized();
    }

    lock (emergencies)
    {
        return Results.Ok(emergencies
            .Where(e => !e.Resolved && user.Organisations.Contains(e.Organisation.ID))
            .Select(e => new { EmergencyID = e.Id, OrgName = e.Organisation.Name, Category = e.Category })
            .ToArray());
    }
});

// The client sends the same organisation whatever the emergency, so the emergency is found by eid.
app.MapGet("v3/org/{orgId}/emergency/stream", (int eid, HttpRequest request) =>
{
    SeedUser? user = SessionUser(request);
    if (user == null)
    {
        return Unauthorized();
    }

    Emergency? emergency;
    lock (emergencies)
    {
        emergency = emergencies.FirstOrDefault(e => e.Id == eid && user.Organisations.Contains(e.Organisation.ID));
    }

    if (emergency == null)
    {
        return Error(StatusCodes.Status404NotFound, "Emergency not found.");
    }

    DeclareBody d = emergency.Declaration;
    return Results.Ok(new[]
    {
        new { What = "Emergency Update", Line1 = $"{emergency.Category} at {emergency.Location.LocaName} ({emergency.Organisation.Name}), declared by {emergency.DeclaredBy.FullName} at {emergency.DeclaredAt:HH:mm}" },
        new { What = "Workstation Information", Line1 = $"Workstation {d.WSName}, device {d.DeviceID}, app {d.AppVersion}, at {d.Lat}, {d.Lon}" }
    });
});

app.MapPut("v3/platform/{userId:int}/password", (int userId, PasswordRequest body, HttpRequest request) =>
{
    SeedUser? user = SessionUser(request);
    if (user?.ID != userId)
    {
        return Unauthorized();
    }

    if (body.oUserCreds?.OldPwd != user.Password)
    {
        return Results.Ok("ERROR: Existing Password is incorrect");
    }

    if (string.IsNullOrEmpty(body.oUserCreds.NewPwd))
    {
        return Error(StatusCodes.Status400BadRequest, "The new password is empty.");
    }

    user.Password = body.oUserCreds.NewPwd;
    return Results.Ok("Password changed.");
});

app.MapPost("v3/platform/feedback", (FeedbackRequest body, HttpRequest request) =>
{
    SeedUser? user = SessionUser(request);
    if (user == null)
    {
        return Unauthorized();
    }

    JsonElement feedback = body.oUserFeedback;
    Console.WriteLine($"Feedback from {user.FullName} <{user.Email}>: {feedback}");
    return Results.Ok("Thank you for your feedback.");
});

// The operators' side, which the client never calls: resolves an active emergency.
app.MapDelete("v3/org/{orgId}/emergency/{id:int}", (string orgId, int id) =>
{
    lock (emergencies)
    {
        int index = emergencies.FindIndex(e => e.Id == id && e.Organisation.ID == orgId && !e.Resolved);
        if (index < 0)
        {
            return Error(StatusCodes.Status404NotFound, "No active emergency with that ID in this organisation.");
        }

        emergencies[index] = emergencies[index] with { Resolved = true };
        Console.WriteLine($"Emergency {id} resolved");
        return Results.Ok($"Emergency {id} resolved.");
    }
});

app.Run();

record Seed(List<SeedOrganisation> Organisations, List<SeedUser> Users);

record SeedOrganisation(string ID, string Name, List<SeedLocation> Locations, List<SeedCategory> Categories);

record SeedLocation(string ID, string LocaName, string Poly);

record SeedCategory(string ID, string Name, int Icon, string IconPath, int Priority);

class SeedUser
{
    public int ID { get; init; }
    public string Username { get; init; } = "";
    public string Password { get; set; } = "";
    public string FullName { get; init; } = "";
    public string Email { get; init; } = "";
    public bool IsMFA { get; init; }
    public List<string> Organisations { get; init; } = new();
    public string? Image { get; init; }
}

record Challenge(SeedUser User, string Code);

record Emergency(int Id, SeedOrganisation Organisation, string Category, SeedLocation Location, SeedUser DeclaredBy,
    DeclareBody Declaration, DateTime DeclaredAt, bool Resolved = false);

record LoginRequest(LoginBody? oLogin);

record LoginBody(string? Username, string? Password, string? Context);

record MfaRequest(string? MFAToken, string? MFACode);

record DeclareRequest(DeclareBody? oEmergencyDesktop);

record DeclareBody(int UserID, string? Category, string? Location, string? Lat, string? Lon, string? WSName, string? AppVersion, int DeviceID);

record PasswordRequest(PasswordBody? oUserCreds);

record PasswordBody(string? OldPwd, string? NewPwd, int DeviceID);

record FeedbackRequest(JsonElement oUserFeedback);
