/*
 * Calls the RENRIZA entity endpoints over HTTP, mostly as manager. It checks OData query options,
 * create/read/change/delete round trips, ETag concurrency and permission levels. Rows are created
 * through the API with GUID-based codes by CreateItemAsync and CreateComplaintAsync, and one table
 * is written by SQL through WebHost.ExecuteCompanySqlAsync. Put adds the If-Match header the
 * concurrency checks need. Each test reads back only rows it made, by their key or code.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using BeasBusiness.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.Edm;
using Xunit.Abstractions;

namespace Enterprise.Tests.Web;

/// <summary>
/// The RENRIZA entity controllers (api/renriza) through the host: the OData sets, the writes of a few
/// families, the permission gate and optimistic concurrency.
/// </summary>
[Collection(WebHostCollection.Name)]
public class EntityControllerTests(WebHost host, ITestOutputHelper output)
{
    [Fact]
    public async Task EveryEntitySetAnswersTopAndCount()
    {
        var client = await host.ManagerAsync();
        // Maps each controller's route templates to the controllers behind them, ignoring case.
        var controllers = WebHost.Controllers()
            .SelectMany(c => c.GetCustomAttributes(typeof(RouteAttribute), false).Cast<RouteAttribute>().Select(r => (Route: r.Template, Controller: c)))
            .ToLookup(r => r.Route, r => r.Controller, StringComparer.OrdinalIgnoreCase);
        var faults = new List<string>();
        var answered = 0;

        foreach (var set in ODataEdmModel.GetRenrizaEdmModel().EntityContainer.EntitySets().Select(s => s.Name))
        {
            // A set is skipped, with the reason logged, when the host lists any controller on its
            // route as unresolved. A set with no controller is still requested.
            var unresolved = controllers["api/renriza/" + set].Select(c => host.UnresolvedControllers.GetValueOrDefault(c)).FirstOrDefault(r => r is not null);
            if (unresolved is not null)
            {
                output.WriteLine($"skipped {set}: {unresolved}");
                continue;
            }
            try
            {
                using var response = await client.GetAsync($"/api/renriza/{set}?$top=1&$count=true");
                var body = await WebHost.JsonAsync(response);
                // A 400 with error code ValidationFailed means the set needs query parameters; it
                // is logged but counted neither as answered nor as a fault.
                if (response.StatusCode == HttpStatusCode.BadRequest && body.GetProperty("error").GetProperty("code").GetString() == "ValidationFailed")
                    output.WriteLine($"{set} needs parameters: {body.GetProperty("error").GetProperty("message")}");
                else if (response.StatusCode != HttpStatusCode.OK || body.GetProperty("value").GetArrayLength() > 1 || !body.TryGetProperty("@odata.count", out _))
                    faults.Add($"{set}: {(int)response.StatusCode} {body}");
                else answered++;
            }
            catch (Exception e)
            {
                // Faults are collected instead of thrown, so one run reports every failing set.
                faults.Add($"{set}: {e.GetBaseException().Message}");
            }
        }

        output.WriteLine($"{answered} sets answered");
        // All faults are shown together, one per line.
        Assert.True(faults.Count == 0, string.Join("\n", faults));
    }

    [Fact]
    public async Task FilterSelectOrderByAndCountShapeTheComplaintSet()
    {
        var client = await host.ManagerAsync();
        var item = await CreateItemAsync(client);
        var first = await CreateComplaintAsync(client, item, "first");
        var second = await CreateComplaintAsync(client, item, "second");

        var read = await WebHost.JsonAsync(await client.GetAsync(
            $"/api/renriza/Complaints?$filter=ItemCode eq '{item}'&$select=Id,Remarks1&$orderby=Id desc&$count=true&$top=1"));

        // The count is taken over the filter, not the page: both complaints match while $top
        // leaves one row.
        Assert.Equal(2, read.GetProperty("@odata.count").GetInt32());
        var row = Assert.Single(read.GetProperty("value").EnumerateArray());
        // Ordered by Id descending, the one row is the second complaint, and $select has dropped
        // ItemCode.
        Assert.Equal(second, row.GetProperty("Id").GetInt32());
        Assert.Equal("second", row.GetProperty("Remarks1").GetString());
        Assert.False(row.TryGetProperty("ItemCode", out _));
        // Ids grow in creation order, which is why "Id desc" puts the second complaint first.
        Assert.True(first < second);
    }

    [Fact]
    public async Task ResourcesAreOrderedByTheirLongTextDescription()
    {
        var client = await host.ManagerAsync();
        // The code is "R" plus six upper-case hex digits, the prefix the startswith filter uses.
        var code = "R" + Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();
        // BEZ is a long text that HANA orders only as TO_NVARCHAR, the table alias before it kept in front.
        (await client.PostAsJsonAsync("/api/renriza/Resources", new { Code = code + "A", Description = "a resource" })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("/api/renriza/Resources", new { Code = code + "B", Description = "b resource" })).EnsureSuccessStatusCode();

        var read = await WebHost.JsonAsync(await client.GetAsync(
            $"/api/renriza/Resources?$filter=startswith(Code,'{code}')&$orderby=Description desc&$select=Code"));

        // Descending description order puts "b resource" before "a resource".
        Assert.Equal([code + "B", code + "A"], read.GetProperty("value").EnumerateArray().Select(r => r.GetProperty("Code").GetString()));
    }

    [Fact]
    public async Task WorkOrderPositionsArePagedInTheOrderOfTheirOrdersCustomer()
    {
        var client = await host.ManagerAsync();
        (await client.PostAsJsonAsync("/api/renriza/Priorities", new { PriorityId = "Std", Description = "Standard" })).Dispose();
        using var created = await client.PostAsJsonAsync("/api/renriza/WorkOrders/header", new { DocEntry = 0, Item = "HEADERITEM" });
        // The header's response body is the new DocEntry as a bare JSON number.
        var key = (await WebHost.JsonAsync(created)).GetInt32();
        var item = await CreateItemAsync(client);
        (await client.PostAsJsonAsync($"/api/renriza/WorkOrderPositions/{key}", new { DocEntry = key, LineNumber = 0, ItemCode = item, QuantityConsumption = 2m })).EnsureSuccessStatusCode();

        // The customer is the header's: a page in its order is a subquery whose flag columns have plain aliases.
        var read = await WebHost.JsonAsync(await client.GetAsync($"/api/renriza/WorkOrderPositionList?$filter=DocEntry eq {key}&$orderby=CustomerId desc&$top=5"));

        // Only the one position of the new order comes back.
        Assert.Equal(item, Assert.Single(read.GetProperty("value").EnumerateArray()).GetProperty("ItemCode").GetString());
    }

    [Fact]
    public async Task AProjectWithoutStatusIsListedForPostings()
    {
        var client = await host.ManagerAsync();
        var code = "P" + Guid.NewGuid().ToString("N")[..7].ToUpperInvariant();
        // B1 keeps the projects (no controller writes one); this one has no status row.
        await WebHost.ExecuteCompanySqlAsync(
            "INSERT INTO {0}.\"OPRJ\" (\"PrjCode\", \"PrjName\", \"Active\", \"Locked\") VALUES (@code, 'project', 'Y', 'N')", ("code", code));

        var read = await WebHost.JsonAsync(await client.GetAsync($"/api/renriza/InventoryTransactionProjects?$filter=Code eq '{code}'"));

        var row = Assert.Single(read.GetProperty("value").EnumerateArray());
        // With no status row the project is still listed, and StatusText and Bitmap are JSON null.
        Assert.Equal((JsonValueKind.Null, JsonValueKind.Null), (row.GetProperty("StatusText").ValueKind, row.GetProperty("Bitmap").ValueKind));
    }

    [Fact]
    public async Task ComplaintIsChangedWithItsETagAndAStaleETagIsRefusedWith412()
    {
        var client = await host.ManagerAsync();
        var item = await CreateItemAsync(client);
        var id = await CreateComplaintAsync(client, item, "as created");
        using var read = await client.GetAsync($"/api/renriza/Complaints/{id}");
        // This is the ETag of the complaint as created; both PUTs below send it in If-Match.
        var etag = read.Headers.ETag!;

        using var change = Put($"/api/renriza/Complaints/{id}", etag, new { Kind = 3, ItemCode = item, Remarks1 = "changed", ComplaintQuantity = 4m });
        using var changed = await client.SendAsync(change);
        // The second change still carries the old ETag, which the first change has made stale.
        using var stale = Put($"/api/renriza/Complaints/{id}", etag, new { Kind = 3, ItemCode = item, Remarks1 = "lost update" });
        using var refused = await client.SendAsync(stale);
        var after = await WebHost.JsonAsync(await client.GetAsync($"/api/renriza/Complaints/{id}"));

        Assert.Equal(HttpStatusCode.OK, changed.StatusCode);
        // A successful change returns a new ETag.
        Assert.NotEqual(etag, changed.Headers.ETag);
        // The stale write is refused with 412, and the stored complaint keeps the first change's
        // remarks and quantity 4.
        Assert.Equal(HttpStatusCode.PreconditionFailed, refused.StatusCode);
        Assert.Equal("ConcurrencyConflict", (await WebHost.JsonAsync(refused)).GetProperty("error").GetProperty("code").GetString());
        Assert.Equal("changed", after.GetProperty("Remarks1").GetString());
        Assert.Equal(4m, after.GetProperty("ComplaintQuantity").GetDecimal());

        // Delete answers 204, and a read afterwards answers 404.
        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/api/renriza/Complaints/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/renriza/Complaints/{id}")).StatusCode);
    }

    [Fact]
    public async Task WarehouseRuleIsCreatedReadChangedAndDeleted()
    {
        var client = await host.ManagerAsync();
        var code = "G" + Guid.NewGuid().ToString("N")[..7].ToUpperInvariant();
        // Warehouse rules are keyed by code and type together, passed as query parameters to
        // by-key.
        var key = $"/api/renriza/WarehouseRules/by-key?code={code}&type=G";

        using var created = await client.PostAsJsonAsync("/api/renriza/WarehouseRules", new { Code = code, Type = "G", Description = "rule" });
        using var read = await client.GetAsync(key);
        // The change sends the ETag the read returned.
        using var change = Put(key, read.Headers.ETag!, new { Code = code, Type = "G", Description = "changed rule" });
        using var changed = await client.SendAsync(change);
        var listed = await WebHost.JsonAsync(await client.GetAsync($"/api/renriza/WarehouseRules?$filter=Code eq '{code}'"));
        using var deleted = await client.DeleteAsync(key);

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.Equal(HttpStatusCode.OK, changed.StatusCode);
        Assert.Equal("changed rule", Assert.Single(listed.GetProperty("value").EnumerateArray()).GetProperty("Description").GetString());
        Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(key)).StatusCode);
    }

    [Fact]
    public async Task ItemRoutingStepIsCreatedReadChangedAndDeleted()
    {
        var client = await host.ManagerAsync();
        var item = await CreateItemAsync(client);
        var key = $"/api/renriza/ItemRoutings/{item}/10";

        using var created = await client.PostAsJsonAsync("/api/renriza/ItemRoutings",
            new { ItemCode = item, PositionId = 10, PositionText = "saw", ResourceCode = "SAW", SetupTime = 1.5m, ProcessTime = 2m });
        // This PUT has no If-Match header and still succeeds; only ProcessTime changes, from 2 to
        // 3.
        using var changed = await client.PutAsJsonAsync(key,
            new { ItemCode = item, PositionId = 10, PositionText = "saw", ResourceCode = "SAW", SetupTime = 1.5m, ProcessTime = 3m });
        var read = await WebHost.JsonAsync(await client.GetAsync(key));
        using var deleted = await client.DeleteAsync(key);
        using var gone = await client.GetAsync(key);

        Assert.True(created.IsSuccessStatusCode, await created.Content.ReadAsStringAsync());
        Assert.True(changed.IsSuccessStatusCode, await changed.Content.ReadAsStringAsync());
        Assert.Equal(3m, read.GetProperty("ProcessTime").GetDecimal());
        Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
        // The 404 body names the entity ITEM_ROUTING under error.params.entity.
        Assert.Equal("ITEM_ROUTING", (await WebHost.JsonAsync(gone)).GetProperty("error").GetProperty("params").GetProperty("entity").GetString());
    }

    [Fact]
    public async Task ItemOperationsReadTheItemsRoutingStepsAndDocumentsNeedTheirScope()
    {
        var client = await host.ManagerAsync();
        var item = await CreateItemAsync(client);
        (await client.PostAsJsonAsync("/api/renriza/ItemRoutings", new { ItemCode = item, PositionId = 10, ResourceCode = "SAW" })).EnsureSuccessStatusCode();

        using var read = await client.GetAsync($"/api/renriza/ItemOperations/{item}/10");
        using var unscoped = await client.GetAsync("/api/renriza/Documents");

        Assert.Equal(HttpStatusCode.OK, read.StatusCode);
        // This answer spells the field resourceCode in camel case, and GetProperty matches case
        // exactly.
        Assert.Equal("SAW", (await WebHost.JsonAsync(read)).GetProperty("resourceCode").GetString());
        // Documents read without any scope parameter is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, unscoped.StatusCode);
    }

    [Fact]
    public async Task AUserIsRefusedUntilGrantedAndTheGrantStopsAtItsLevel()
    {
        var userId = await WebHost.EnsurePlainUserAsync();
        var admin = await host.ManagerAsync();
        // The administration screen reads the catalog (which brings in the program's permissions) before granting.
        (await admin.GetAsync("/api/system/Permissions")).EnsureSuccessStatusCode();
        // Grants other tests left to the same user (e.g. items, which warehouse rules require) are taken back first.
        await WebHost.ExecuteCompanySqlAsync("DELETE FROM {0}.\"BEASWEB_USER_PERMISSIONS\" WHERE \"USERID\" = @id", ("id", (int)userId));

        // Signed in before any grant, the user is refused even a read.
        using var before = await host.SignInAsync("beas", "beas");
        using var refused = await before.GetAsync("/api/renriza/Complaints?$top=1");
        using var grant = await admin.PutAsJsonAsync("/api/system/UserPermissions", new { UserId = userId, PermissionCode = "complaints", Level = "R" });
        // A fresh sign-in after the grant is used for the checks that follow.
        using var after = await host.SignInAsync("beas", "beas");
        using var read = await after.GetAsync("/api/renriza/Complaints?$top=1");
        using var write = await after.PostAsJsonAsync("/api/renriza/Complaints", new { Kind = 3, ItemCode = "X" });
        using var otherArea = await after.GetAsync("/api/renriza/WarehouseRules?$top=1");
        using var reasonWrite = await after.DeleteAsync("/api/renriza/DowntimeReasons/X");

        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal(HttpStatusCode.OK, grant.StatusCode);
        Assert.Equal(HttpStatusCode.OK, read.StatusCode);
        // Level "R" on "complaints" allows reading complaints only. Writing them, warehouse rules
        // and deleting a downtime reason are all refused with 403.
        Assert.Equal(HttpStatusCode.Forbidden, write.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, otherArea.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, reasonWrite.StatusCode);
    }

    /// <summary>
    /// Builds a PUT with a JSON body and the given ETag in If-Match; the caller sends and disposes
    /// it.
    /// </summary>
    private static HttpRequestMessage Put(string uri, System.Net.Http.Headers.EntityTagHeaderValue etag, object body)
    {
        var request = new HttpRequestMessage(HttpMethod.Put, uri) { Content = JsonContent.Create(body) };
        request.Headers.IfMatch.Add(etag);
        return request;
    }

    private static async Task<string> CreateItemAsync(HttpClient client)
    {
        // The code is "W" plus twelve upper-case hex digits, 13 characters. A failed create throws
        // and fails the test.
        var code = "W" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = code, ItemName = "Web test item" })).EnsureSuccessStatusCode();
        return code;
    }

    /// <summary>
    /// Creates a complaint of kind 3 for the item, requires 201 Created and returns the Id from the
    /// body.
    /// </summary>
    private static async Task<int> CreateComplaintAsync(HttpClient client, string item, string remarks)
    {
        using var created = await client.PostAsJsonAsync("/api/renriza/Complaints", new { Kind = 3, ItemCode = item, Remarks1 = remarks });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        return (await WebHost.JsonAsync(created)).GetProperty("Id").GetInt32();
    }
}
