/*
 * Each test signs Alice in through a Harness, scripts replies or exceptions per method and path,
 * and then checks what the manager or the EmergencyChecker returns or raises, together with the
 * exact paths, queries and Basic headers recorded in Harness.Api.Sent.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using IxveLor.Logic.Models;
using Newtonsoft.Json.Linq;

namespace IxveLor.Tests;

/// <summary>
/// The main form's lists, declaring an emergency, the alerts and the connection state.
/// </summary>
public class EmergencyTests
{
    [Fact]
    public async Task MainFormLoadsOrganisationsThenTheChosenOnesLocationsAndCategories()
    {
        using var harness = new Harness();
        await harness.SignInAliceAsync();
        harness.Api.Reply("GET /v3/platform/7/org-list", """[{"ID":"101","Name":"Northfield General Hospital"}]""");
        harness.Api.Reply("GET /v3/org/101/locations", """[{"ID":"1001","LocaName":"Emergency Department","Poly":"\"51.5072, -0.1276\""}]""");
        harness.Api.Reply("GET /v3/org/101/emergency/categories", """[{"ID":"11","Name":"Fire"}]""");

        var organisations = await harness.Manager.GetOrganizationsAsync();
        // The locations request uses the ID taken from the organisation list, which is "101".
        var locations = await harness.Manager.GetLocationsAsync(organisations.Data[0].Id);
        var categories = await harness.Manager.GetCategoriesAsync("101");

        Assert.Equal("Northfield General Hospital", organisations.Data.Single().Name);
        Assert.Equal("\"51.5072, -0.1276\"", locations.Data.Single().Poly);
        Assert.Equal("Fire", categories.Data.Single().Name);
        // Sent[0] and Sent[1] are the sign-in's requests, so the org-list call is Sent[2] and
        // carries "All=", while the locations call is Sent[3] and carries the user ID 7.
        Assert.Equal("/v3/platform/7/org-list?All=", harness.Api.Sent[2].PathAndQuery);
        Assert.Equal("/v3/org/101/locations?user=7", harness.Api.Sent[3].PathAndQuery);
        // Skip(1) leaves out the login request, which carries no session; every later request must
        // send Basic of Alice's token "tok-7".
        Assert.All(harness.Api.Sent.Skip(1), sent => Assert.Equal(Harness.Basic("tok-7"), sent.Authorization));
    }

    [Fact]
    public async Task DeclaringSendsTheLocationAndCategoryAsTheSignedInUser()
    {
        using var harness = new Harness();
        await harness.SignInAliceAsync();
        harness.Api.Reply("POST /v3/org/101/emergency", "\"Emergency 1 declared.\"");

        // Latitude and Longitude of the LocationModel go out as Lat and Lon, while its Id becomes
        // Location.
        var result = await harness.Manager.DeclareEmergencyAsync("101", "11",
            new LocationModel { Id = "1001", Latitude = "51.5072", Longitude = "-0.1276" });

        Assert.True(result.IsSucceeded);
        var sent = harness.Api.Sent.Last();
        Assert.Equal("/v3/org/101/emergency?desktop&type=unmanaged", sent.PathAndQuery);
        var declaration = JObject.Parse(sent.Body!)["oEmergencyDesktop"]!;
        Assert.Equal(7, (int)declaration["UserID"]!);
        Assert.Equal("11", (string?)declaration["Category"]);
        Assert.Equal("1001", (string?)declaration["Location"]);
        Assert.Equal("51.5072", (string?)declaration["Lat"]);
        Assert.Equal("-0.1276", (string?)declaration["Lon"]);
    }

    [Fact]
    public async Task RefusedDeclarationReportsTheServersMessage()
    {
        using var harness = new Harness();
        await harness.SignInAliceAsync();
        // On a 400 the error body is an object, and the result's Message must be its Message
        // field.
        harness.Api.Reply("POST /v3/org/101/emergency", """{"Message":"Unknown organisation or location."}""", System.Net.HttpStatusCode.BadRequest);

        var result = await harness.Manager.DeclareEmergencyAsync("101", "", new LocationModel { Id = "9" });

        Assert.Equal("Unknown organisation or location.", result.Message);
    }

    [Fact]
    public async Task CheckerReportsNewEmergenciesRepeatsAndResolution()
    {
        using var harness = new Harness();
        await harness.SignInAliceAsync();
        // The checker raises its events away from the test thread, so a BlockingCollection lets
        // Poll wait up to ten seconds for the next one.
        var events = new BlockingCollection<string>();
        harness.Checker.ActiveEmergenciesReceived += (emergencies, isNew) =>
            events.Add(string.Join(",", emergencies.Select(e => $"{e.Id}:{e.CategoryName}")) + (isNew ? " new" : " same"));
        harness.Checker.EmergenciesResolved += () => events.Add("resolved");

        string Poll(string list)
        {
            harness.Api.Reply("GET /v3/platform/7/emergency-list", list);
            // Start polls at once, each time it is called.
            harness.Checker.Start();
            Assert.True(events.TryTake(out var seen, TimeSpan.FromSeconds(10)));
            // The checker records the list just after raising its event.
            Thread.Sleep(100);
            return seen!;
        }

        const string fire = """{"EmergencyID":1,"OrgName":"Northfield","Category":"Fire"}""";
        const string medical = """{"EmergencyID":2,"OrgName":"Riverside","Category":"Medical"}""";
        // The first list is new; adding emergency 2 makes it new again; the same two IDs in
        // reverse order give "same", so order does not count as a change.
        Assert.Equal("1:Fire new", Poll($"[{fire}]"));
        Assert.Equal("1:Fire,2:Medical new", Poll($"[{fire},{medical}]"));
        Assert.Equal("2:Medical,1:Fire same", Poll($"[{medical},{fire}]"));

        // A failed poll neither resolves the emergencies nor makes them new again.
        harness.Api.Reply("GET /v3/platform/7/emergency-list", """{"Message":"Server error"}""", System.Net.HttpStatusCode.InternalServerError);
        // A failed poll raises no event to wait on, so the test waits for the request count to
        // grow instead.
        int sent = harness.Api.Sent.Count;
        harness.Checker.Start();
        Assert.True(SpinWait.SpinUntil(() => harness.Api.Sent.Count > sent, TimeSpan.FromSeconds(10)));
        Thread.Sleep(100);
        Assert.Equal("2:Medical,1:Fire same", Poll($"[{medical},{fire}]"));
        // An empty list raises EmergenciesResolved instead of ActiveEmergenciesReceived.
        Assert.Equal("resolved", Poll("[]"));
        harness.Checker.Stop();
        // The emergency-list request carries no query string.
        Assert.Equal("/v3/platform/7/emergency-list", harness.Api.Sent.Last().PathAndQuery);
    }

    [Fact]
    public async Task EmergencyDetailsAreFetchedByEmergencyId()
    {
        using var harness = new Harness();
        await harness.SignInAliceAsync();
        harness.Api.Reply("GET /v3/org/3219/emergency/stream",
            """[{"What":"Emergency Update","Line1":"Fire at Emergency Department"},{"What":"Workstation Information","Line1":"Workstation PCSIWindows"}]""");

        // GetEmergencyDetailsAsync gets only the emergency ID, yet the request goes to
        // organisation 3219 with userid=7 and eid=5 in its query.
        var details = await harness.Manager.GetEmergencyDetailsAsync(5);

        Assert.Equal("/v3/org/3219/emergency/stream?userid=7&eid=5", harness.Api.Sent.Last().PathAndQuery);
        Assert.Equal(["Emergency Update", "Workstation Information"], details.Data.Select(d => d.What));
    }

    [Fact]
    public async Task ConnectionLostAndRestoredAreRelayedOnceEach()
    {
        using var harness = new Harness();
        await harness.SignInAliceAsync();
        var events = new List<string>();
        harness.Checker.ConnectionLost += () => events.Add("lost");
        harness.Checker.ConnectionEstablished += () => events.Add("established");

        // An HttpRequestException wrapping a SocketException is what counts here as a lost
        // connection.
        harness.Api.Throw("GET /v3/platform/7/org-list", new HttpRequestException("down", new SocketException()));
        var failed = await harness.Manager.GetOrganizationsAsync();
        await harness.Manager.GetOrganizationsAsync();
        harness.Api.Reply("GET /v3/platform/7/org-list", "[]");
        await harness.Manager.GetOrganizationsAsync();
        await harness.Manager.GetOrganizationsAsync();

        Assert.False(failed.IsSucceeded);
        // Two failed calls raise ConnectionLost once, and the two successful calls that follow
        // raise ConnectionEstablished once.
        Assert.Equal(["lost", "established"], events);
    }
}
