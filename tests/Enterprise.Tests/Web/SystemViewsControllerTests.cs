/*
 * Runs the system, navigation and views endpoints through the shared WebHost on records the tests
 * create through the same API. The attachments folder setting is the one exception, written by
 * SQL. One test walks the API explorer's parameter-free GET routes under api/system/ and
 * api/views/ and collects every 5xx answer. The others each drive one feature through create,
 * change, list and delete and check the JSON that comes back. New keys come from GUID fragments so
 * that rows left by earlier runs or other tests do not disturb the assertions.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Xunit.Abstractions;

namespace Enterprise.Tests.Web;

/// <summary>
/// The System, Navigation and Views controllers (api/system, api/views) through the host, on data made
/// through the API.
/// </summary>
[Collection(WebHostCollection.Name)]
public class SystemViewsControllerTests(WebHost host, ITestOutputHelper output)
{
    [Fact]
    public async Task EveryParameterFreeSystemAndViewReadAnswersWithoutAServerFault()
    {
        var client = await host.ManagerAsync();
        // Routes come from the API explorer, so a new GET action under these prefixes joins the
        // sweep without editing the test. A '{' marks a route parameter, and those routes are left
        // out because they would need values.
        var reads = host.Services.GetRequiredService<IApiDescriptionGroupCollectionProvider>().ApiDescriptionGroups.Items
            .SelectMany(g => g.Items)
            .Where(a => a.HttpMethod == "GET" && a.RelativePath is { } path && !path.Contains('{')
                && (path.StartsWith("api/system/", StringComparison.Ordinal) || path.StartsWith("api/views/", StringComparison.Ordinal))
                // The legacy engine's pool (started processes) has its own host tests.
                && !path.StartsWith("api/views/legacy-api/", StringComparison.Ordinal))
            .ToList();
        var faults = new List<string>();

        foreach (var read in reads)
        {
            // The controller type is taken from the action so it can be looked up in
            // UnresolvedControllers.
            var controller = ((ControllerActionDescriptor)read.ActionDescriptor).ControllerTypeInfo.AsType();
            // A controller whose constructor cannot be satisfied would answer 500 for a reason
            // ServiceProviderTests already reports, so its routes are logged and skipped here.
            var reason = host.UnresolvedControllers.GetValueOrDefault(controller);
            if (reason is not null)
            {
                output.WriteLine($"skipped {read.RelativePath}: {reason}");
                continue;
            }
            using var response = await client.GetAsync("/" + read.RelativePath);
            // Only server faults count; a 4xx from a read that needs query values still passes.
            if ((int)response.StatusCode >= 500)
                faults.Add($"{read.RelativePath}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        }

        // The count guard keeps the test from passing when the filter matches few or no routes.
        Assert.True(reads.Count > 50, $"{reads.Count} reads");
        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }

    [Fact]
    public async Task NavigationStepsFirstNextPreviousAndLastOverThreeRecords()
    {
        var client = await host.ManagerAsync();
        var item = await CreateItemAsync(client);
        var keys = new List<int>();
        // Three complaints are made one after another, so the checks below expect their keys to
        // follow in that order under navigation.
        for (var i = 0; i < 3; i++)
        {
            using var created = await client.PostAsJsonAsync("/api/renriza/Complaints", new { Kind = 3, ItemCode = item });
            keys.Add((await WebHost.JsonAsync(created)).GetProperty("Id").GetInt32());
        }
        // Step reads the "key" property of a navigation answer; GetString gives null when the
        // property is JSON null.
        async Task<string?> Step(string path) =>
            (await WebHost.JsonAsync(await client.GetAsync("/api/system/navigation/complaints/" + path))).GetProperty("key").GetString();

        Assert.Equal(keys[1].ToString(), await Step($"next?key={keys[0]}"));
        Assert.Equal(keys[2].ToString(), await Step($"next?key={keys[1]}"));
        // Stepping next from the newest record yields a null key.
        Assert.Null(await Step($"next?key={keys[2]}"));
        Assert.Equal(keys[1].ToString(), await Step($"previous?key={keys[2]}"));
        Assert.Equal(keys[2].ToString(), await Step("last"));
        // First may be a complaint older than this test's records, so only an upper bound of
        // keys[0] is checked.
        Assert.True(int.Parse(await Step("first") ?? "0") <= keys[0]);
    }

    [Fact]
    public async Task CustomFieldIsDefinedChangedListedAndRemoved()
    {
        var client = await host.ManagerAsync();
        // Code and Name go empty; the with-expression below copies this anonymous object with only
        // Label changed.
        var field = new { Code = "", Name = "", EntityName = "BusinessPartner", Label = "Group", SourceKind = "Formula", Formula = "GroupCode", DataType = "number", Visible = 1 };
        // Every existing BusinessPartner field is deleted first so the Assert.Single check below
        // sees only this test's field.
        foreach (var old in (await WebHost.JsonAsync(await client.GetAsync("/api/system/CustomFields/entity/BusinessPartner"))).EnumerateArray())
            await client.DeleteAsync($"/api/system/CustomFields/{old.GetProperty("FieldId").GetInt32()}");

        using var created = await client.PostAsJsonAsync("/api/system/CustomFields", field);
        var id = (await WebHost.JsonAsync(created)).GetProperty("FieldId").GetInt32();
        using var changed = await client.PutAsJsonAsync($"/api/system/CustomFields/{id}", field with { Label = "Customer group" });
        var listed = await WebHost.JsonAsync(await client.GetAsync("/api/system/CustomFields/entity/BusinessPartner"));
        using var deleted = await client.DeleteAsync($"/api/system/CustomFields/{id}");

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.True(changed.IsSuccessStatusCode, await changed.Content.ReadAsStringAsync());
        Assert.Equal("Customer group", Assert.Single(listed.EnumerateArray()).GetProperty("Label").GetString());
        Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
        // After the delete, a read by the same id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/system/CustomFields/{id}")).StatusCode);
    }

    [Fact]
    public async Task GridViewIsSavedChangedListedAndDeleted()
    {
        var client = await host.ManagerAsync();
        // A random table id scopes the list-by-table reads to the one view this test makes, so the
        // single-item and empty checks hold.
        var table = "complaints-" + Guid.NewGuid().ToString("N")[..8];

        using var created = await client.PostAsJsonAsync("/api/system/GridViews", new { TableId = table, Name = "Mine", Visibility = "private", StateJson = "{\"columns\":[\"Id\"]}" });
        var id = (await WebHost.JsonAsync(created)).GetProperty("Id").GetString();
        using var changed = await client.PutAsJsonAsync($"/api/system/GridViews/by-id?id={id}", new { TableId = table, Name = "Mine, sorted", StateJson = "{\"sort\":\"Id\"}" });
        var listed = await WebHost.JsonAsync(await client.GetAsync($"/api/system/GridViews?tableId={table}"));
        using var deleted = await client.DeleteAsync($"/api/system/GridViews/by-id?id={id}");
        var after = await WebHost.JsonAsync(await client.GetAsync($"/api/system/GridViews?tableId={table}"));

        Assert.True(changed.IsSuccessStatusCode, await changed.Content.ReadAsStringAsync());
        var view = Assert.Single(listed.EnumerateArray());
        Assert.Equal("Mine, sorted", view.GetProperty("Name").GetString());
        Assert.Equal("{\"sort\":\"Id\"}", view.GetProperty("StateJson").GetString());
        // The owner is the signed-in user, although the request named none.
        Assert.Equal("manager", view.GetProperty("OwnerCode").GetString());
        Assert.True(deleted.IsSuccessStatusCode);
        Assert.Empty(after.EnumerateArray());
    }

    [Fact]
    public async Task AttachmentUploadsIntoTheCompanysFolderAndDownloads()
    {
        // A fresh temporary folder per run, written as the company's attachment path before the
        // upload.
        var folder = Directory.CreateTempSubdirectory("beas-attachments-").FullName;
        // The company's attachments folder (SAP B1 General Settings > Path), where the program stores uploads.
        await WebHost.ExecuteCompanySqlAsync("UPDATE {0}.\"OADP\" SET \"AttachPath\" = @path", ("path", folder));
        var client = await host.ManagerAsync();
        var name = $"note-{Guid.NewGuid():N}.txt";
        // The part is named "file" and carries the random file name that the download URL and disk
        // check use.
        using var form = new MultipartFormDataContent { { new StringContent("routing note"), "file", name } };

        using var uploaded = await client.PostAsync("/api/system/attachments", form);
        using var downloaded = await client.GetAsync($"/api/system/attachments/{name}");
        using var missing = await client.GetAsync("/api/system/attachments/no-such-file.txt");

        Assert.Equal(HttpStatusCode.Created, uploaded.StatusCode);
        Assert.Equal($"api/system/attachments/{name}", (await WebHost.JsonAsync(uploaded)).GetProperty("Url").GetString());
        // Reading the file straight from the folder shows the upload went to the configured path,
        // not just that the API can return it.
        Assert.Equal("routing note", await File.ReadAllTextAsync(Path.Combine(folder, name)));
        Assert.Equal("routing note", await downloaded.Content.ReadAsStringAsync());
        // A name with no file behind it answers 404.
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task SessionsViewShowsTheCurrentSession()
    {
        // A unique User-Agent lets the check pick this test's session out of all active sessions.
        var agent = "web-test-" + Guid.NewGuid().ToString("N")[..8];
        // A fresh client, not the cached manager, because the header has to be on the login
        // request that opens the session.
        using var client = host.CreateClient();
        client.DefaultRequestHeaders.UserAgent.ParseAdd(agent);
        (await client.PostAsJsonAsync("/api/renriza/auth/login", new { CompanyDB = WebHost.Company, UserName = "manager", Password = "manager" })).EnsureSuccessStatusCode();

        using var active = await client.GetAsync("/api/views/sessions/active");

        Assert.Equal(HttpStatusCode.OK, active.StatusCode);
        var session = Assert.Single((await WebHost.JsonAsync(active)).EnumerateArray(), s => s.GetProperty("UserAgent").GetString() == agent);
        Assert.Equal("manager", session.GetProperty("UserCode").GetString());
        Assert.True(session.GetProperty("IsActive").GetBoolean());
    }

    [Fact]
    public async Task SignInsAtTheSameMomentEachGetTheirOwnSession()
    {
        await WebHost.EnsurePlainUserAsync();

        // Sixteen logins run at once on separate clients, each with its own cookie.
        var logins = await Task.WhenAll(Enumerable.Range(0, 16).Select(async _ =>
        {
            using var client = host.CreateClient();
            using var login = await client.PostAsJsonAsync("/api/renriza/auth/login", new { CompanyDB = WebHost.Company, UserName = "beas", Password = "beas" });
            return (login.StatusCode, Body: await login.Content.ReadAsStringAsync());
        }));

        Assert.All(logins, l => Assert.True(l.StatusCode == HttpStatusCode.OK, l.Body));
        // Sixteen distinct session ids mean no two concurrent logins shared or overwrote a
        // session.
        Assert.Equal(16, logins.Select(l => JsonDocument.Parse(l.Body).RootElement.GetProperty("sessionId").GetString()).Distinct().Count());
    }

    [Fact]
    public async Task ItemStructureShowsTheRoutingStepAndAnUnusedItemHasNoWhereUsed()
    {
        var client = await host.ManagerAsync();
        var item = await CreateItemAsync(client);
        (await client.PostAsJsonAsync("/api/renriza/ItemRoutings",
            new { ItemCode = item, PositionId = 10, PositionText = "saw", ResourceCode = "SAW", SetupTime = 1.5m, ProcessTime = 2m })).EnsureSuccessStatusCode();

        var tree = await WebHost.JsonAsync(await client.GetAsync($"/api/views/item-structure/{item}"));
        var usedIn = await WebHost.JsonAsync(await client.GetAsync($"/api/views/item-structure/{item}/where-used"));

        // The one routing step posted above shows up as the item's single child node, with its
        // resource and process time.
        var operation = Assert.Single(tree.GetProperty("rootNode").GetProperty("children").EnumerateArray());
        Assert.Equal("Operation", operation.GetProperty("nodeType").GetString());
        Assert.Equal("SAW", operation.GetProperty("resourceCode").GetString());
        Assert.Equal(2m, operation.GetProperty("processTime").GetDecimal());
        // A newly created item is used in nothing, so where-used has no children.
        Assert.Empty(usedIn.GetProperty("rootNode").GetProperty("children").EnumerateArray());
    }

    private static async Task<string> CreateItemAsync(HttpClient client)
    {
        // "W" plus 12 uppercase hex characters from a new GUID gives a 13-character code unlikely
        // to collide across runs.
        var code = "W" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = code, ItemName = "Web test item" })).EnsureSuccessStatusCode();
        return code;
    }
}
