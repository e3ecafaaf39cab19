/*
 * Each account test builds a Harness, signs Alice in, queues a canned reply for the endpoint under
 * test, calls the manager, then checks the result and the JSON body recorded in Harness.Api.Sent.
 * The two settings tests use no Harness: they pair SettingsManager with a UserPreferencesStore
 * rooted in a random temp folder, which is deleted afterwards.
 */
using IxveLor.Client.Config;
using IxveLor.Logic;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;

namespace IxveLor.Tests;

/// <summary>
/// Contact us, the profile image, the password and the alert-sound setting.
/// </summary>
public class AccountTests
{
    [Fact]
    public async Task FeedbackIsSentAsTheSignedInUser()
    {
        using var harness = new Harness();
        await harness.SignInAliceAsync();
        harness.Api.Reply("POST /v3/platform/feedback", "\"Thank you for your feedback.\"");

        var result = await harness.Manager.PostFeedbackAsync("Works well");

        Assert.True(result.IsSucceeded);
        // The body wraps the feedback in oUserFeedback; UserID 7 is Alice's ID from the sign-in,
        // since PostFeedbackAsync is given only the text.
        var feedback = JObject.Parse(harness.Api.Sent.Last().Body!)["oUserFeedback"]!;
        Assert.Equal(7, (int)feedback["UserID"]!);
        Assert.Equal("Works well", (string?)feedback["Comments"]);
    }

    [Fact]
    public async Task PasswordChangeSucceedsAndAWrongExistingPasswordIsAnError()
    {
        using var harness = new Harness();
        await harness.SignInAliceAsync();
        harness.Api.Reply("PUT /v3/platform/7/password", "\"Password changed.\"");

        // ChangePasswordAsync takes the new password first and the existing one second, as the
        // OldPwd and NewPwd checks below confirm.
        var changed = await harness.Manager.ChangePasswordAsync("new-pass", "alice-pass");
        // The refusal is a quoted string sent with the default reply status, yet the result must
        // still fail and carry that string as its Message.
        harness.Api.Reply("PUT /v3/platform/7/password", "\"ERROR: Existing Password is incorrect\"");
        var refused = await harness.Manager.ChangePasswordAsync("new-pass", "wrong");

        Assert.True(changed.IsSucceeded);
        // Sent[0] and Sent[1] are the two sign-in requests, so Sent[2] is the first password
        // change.
        var credentials = JObject.Parse(harness.Api.Sent[2].Body!)["oUserCreds"]!;
        Assert.Equal("alice-pass", (string?)credentials["OldPwd"]);
        Assert.Equal("new-pass", (string?)credentials["NewPwd"]);
        Assert.False(refused.IsSucceeded);
        Assert.Equal("ERROR: Existing Password is incorrect", refused.Message);
    }

    /// <summary>
    /// Twelve Base64 characters with one padding sign decode to 12 / 4 * 3 - 1 = 8 bytes; text that
    /// is not Base64, and an empty string, must both give null rather than an empty array.
    /// </summary>
    [Theory]
    [InlineData("iVBORw0KGgo=", 8)]
    [InlineData("not base64!", null)]
    [InlineData("", null)]
    public async Task ProfileImageIsDecodedFromTheUsersDetails(string image, int? length)
    {
        using var harness = new Harness();
        // With $$ the single braces stay literal JSON and only {{image}} is filled in.
        await harness.SignInAliceAsync(details: $$"""[{"ID":7,"FullName":"Alice Carter","Image":"{{image}}"}]""");

        Assert.Equal(length, harness.Manager.GetUserImage()?.Length);
    }

    [Fact]
    public void SoundSettingIsSavedAndWinsOverTheShippedDefault()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var store = UserPreferencesStore.ForLocalAppData(folder);
        var shipped = Options.Create(new ApplicationSettings { IsSoundEnabled = true });
        try
        {
            Assert.True(new SettingsManager(shipped, store).IsSoundEnabled);

            // A second SettingsManager over the same store saves the choice; the check below reads
            // it back through a fresh store on the same folder, so the saved false beats the
            // shipped true.
            new SettingsManager(shipped, store).SetSoundEnabled(false);

            Assert.Equal(Path.Combine(folder, "IxveLor", "settings.json"), store.FilePath);
            Assert.False(new SettingsManager(shipped, UserPreferencesStore.ForLocalAppData(folder)).IsSoundEnabled);
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    [Theory]
    [InlineData("{ \"IsSoundEnabled\": fal")]
    [InlineData("oversized")]
    public void BrokenOrOversizedSettingsFileFallsBackToTheDefault(string content)
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var store = UserPreferencesStore.ForLocalAppData(folder);
        Directory.CreateDirectory(Path.GetDirectoryName(store.FilePath)!);
        // The oversized case is valid JSON followed by MaxFileBytes spaces, so the file exceeds
        // the limit even though it parses, and Load must still give null.
        File.WriteAllText(store.FilePath, content == "oversized"
            ? "{\"IsSoundEnabled\":false}" + new string(' ', UserPreferencesStore.MaxFileBytes)
            : content);
        try
        {
            Assert.Null(store.Load());
            Assert.True(new SettingsManager(Options.Create(new ApplicationSettings { IsSoundEnabled = true }), store).IsSoundEnabled);
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }
}
