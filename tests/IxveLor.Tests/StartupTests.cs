/*
 * Checks the one-off start-up housekeeping and two client rules. LegacyCredentialPurge clears
 * stored credentials only until it has written the store's format marker. LegacyLogCleanup deletes
 * log-prefixed files from the top level of one folder and counts the result. ClientUserAgent
 * builds the header text, and the error message of a failed call comes from a JSON Message field
 * or otherwise from the raw body.
 */
using IxveLor.Client;
using IxveLor.Common.Helpers;
using System.Net;

namespace IxveLor.Tests;

/// <summary>
/// The start's housekeeping, and the client's rules under every call: its User-Agent and the error text
/// it takes from a reply.
/// </summary>
public class StartupTests
{
    [Fact]
    public void OldFormatCredentialsArePurgedOnceAndTheMarkerWritten()
    {
        var store = new MemoryCredentialStore { UserId = 7, Token = "old" };

        // With no marker present, the first purge forgets the credentials and writes the marker.
        var first = LegacyCredentialPurge.PurgeLegacyCredentials(store);
        // The credentials saved after the first run survive, because the second purge sees the
        // marker and does nothing.
        store.RememberUser(7, "new");
        var second = LegacyCredentialPurge.PurgeLegacyCredentials(store);

        Assert.True(first.Purged);
        Assert.False(second.Purged);
        Assert.Equal("new", store.Token);
        Assert.True(store.Marker);
    }

    [Fact]
    public void FailedPurgeReportsTheErrorAndLeavesNoMarker()
    {
        // ForgetFailure makes ForgetUser throw, which exercises the purge's error path.
        var store = new MemoryCredentialStore { Token = "old", ForgetFailure = new IOException() };

        var result = LegacyCredentialPurge.PurgeLegacyCredentials(store);

        // The failure is reported by exception type name, and no marker is written, so the purge
        // will be tried again next start.
        Assert.Equal(new LegacyCredentialPurgeResult(false, "IOException"), result);
        Assert.False(store.Marker);
    }

    [Fact]
    public void OnlyTopLevelLegacyLogsAreDeleted()
    {
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        Directory.CreateDirectory(Path.Combine(folder, "old"));
        foreach (var name in new[] { "log-20240101.txt", "log-20240102.txt", "notify-20261214.txt", "old/log-20230101.txt" })
        {
            File.WriteAllText(Path.Combine(folder, name), "x");
        }
        // The read-only file is still expected among the two deletions.
        File.SetAttributes(Path.Combine(folder, "log-20240102.txt"), FileAttributes.ReadOnly);
        try
        {
            Assert.Equal(new LegacyLogCleanupResult(2, 0), LegacyLogCleanup.DeleteLegacyLogs(folder));
            // Only the non-log file remains at the top level, and the file in the subfolder is
            // untouched.
            Assert.Equal(["notify-20261214.txt"], Directory.GetFiles(folder).Select(Path.GetFileName));
            Assert.True(File.Exists(Path.Combine(folder, "old", "log-20230101.txt")));
            // A missing folder yields zero counts instead of an exception.
            Assert.Equal(new LegacyLogCleanupResult(0, 0), LegacyLogCleanup.DeleteLegacyLogs(Path.Combine(folder, "missing")));
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    [Theory]
    [InlineData("2.3", "P/2.3.0 (Windows NT 10.0.19045.0)")]
    [InlineData(null, "P/0.0.0 (Windows NT 10.0.19045.0)")]
    public void UserAgentCarriesTheAppVersionWithoutRevisionAndTheOsInAComment(string? appVersion, string expected)
    {
        // "2.3" is written as three parts (2.3.0), a null version becomes 0.0.0, and the OS
        // version goes in parentheses after it.
        Assert.Equal(expected, ClientUserAgent.Build("P", appVersion == null ? null : Version.Parse(appVersion), new Version(10, 0, 19045, 0)));
    }

    [Theory]
    [InlineData("""{"Message":"Organisation not found."}""", "Organisation not found.")]
    [InlineData("Service Unavailable", "Service Unavailable")]
    [InlineData("""{"ErrorCode":"E1"}""", null)]
    public async Task ErrorTextComesFromTheJsonMessageOrTheRawBody(string body, string? expected)
    {
        using var harness = new Harness();
        // Signing in first supplies user id 7, which the org-list route needs.
        await harness.SignInAliceAsync();
        harness.Api.Reply("GET /v3/platform/7/org-list", body, HttpStatusCode.ServiceUnavailable);

        var result = await harness.Manager.GetOrganizationsAsync();

        Assert.False(result.IsSucceeded);
        Assert.Equal(expected, result.Message);
    }
}
