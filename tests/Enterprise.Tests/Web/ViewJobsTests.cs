/*
 * Checks view jobs by writing data through the API, directly through the database context, or
 * through the Service Layer at ServiceLayer, then reading the view endpoints and comparing the
 * numbers. ServiceLayer and Engine come from environment variables, with fallback defaults.
 * ServiceLayerAsync signs a client in and PostAsync posts a one-line document through it.
 * FreePort, Listening and WaitAsync let the ATP test start an engine process, wait for its port
 * and wait for the program to register it. Prop matches JSON property names ignoring case, since
 * answers here use both camelCase and PascalCase.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Others.Tenant;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Web;

/// <summary>
/// View jobs through the running API (api/views, api/system/navigation) on data the test writes through the
/// API and the Service Layer stand-in; the legacy engine is the stand-in beas.exe the settings point at.
/// </summary>
[Collection(WebHostCollection.Name)]
public class ViewJobsTests(WebHost host)
{
    /// <summary>
    /// The API__SapSLUrl__BaseUrl environment variable overrides the Service Layer base URL. The
    /// trailing slash lets relative entity names such as "Orders" be appended to it.
    /// </summary>
    private static readonly string ServiceLayer = Environment.GetEnvironmentVariable("API__SapSLUrl__BaseUrl") ?? "http://127.0.0.1:50000/b1s/v1/";
    /// <summary>
    /// A relative default, later turned into a full path against the current directory by
    /// Path.GetFullPath.
    /// </summary>
    private static readonly string Engine = Environment.GetEnvironmentVariable("API__BeasLegacyApi__ExecutablePath") ?? "stubs/BeasEngine/beas.exe";

    [Fact]
    public async Task QcOrderNavigationStepsOverOrdersWithSamples()
    {
        var client = await host.ManagerAsync();
        // Two quality orders with a sample each, as the QC order creation stores them (its service is not in the build yet).
        int first;
        // QC orders are written straight to the database in a scope pinned to the test company.
        using (var scope = host.Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(WebHost.Company);
            var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
            // Starts after the highest existing DocEntry, or at 1 when there are none. For
            // example, a maximum of 41 gives orders 42 and 43.
            first = (await db.QcOrders.MaxAsync(o => o.DocEntry) ?? 0) + 1;
            foreach (var docEntry in new[] { first, first + 1 })
            {
                // The charge id "N" + DocEntry, for example "N42", ties each order to its sample
                // row.
                var charge = "N" + docEntry;
                db.QcOrders.Add(new QcOrderDB { ChargeId = charge, DocumentNumber = 1, NodeId = "0", DocEntry = docEntry, ItemCode = "NAV", ClosedFlag = "N" });
                // One open sample, S1, for each order, so both count as orders with samples.
                db.QcOrderMeasurements.Add(new QcOrderMeasurementDB { ChargeId = charge, DocumentNumber = 1, NodeId = "S1", InspectionFlag = "O" });
            }
            await db.SaveChangesAsync();
        }
        async Task<string?> Step(string path) =>
            (await WebHost.JsonAsync(await client.GetAsync("/api/system/navigation/qc-orders/" + path))).GetProperty("key").GetString();

        // The second order is the newest, so "last" lands on it.
        Assert.Equal((first + 1).ToString(), await Step("last"));
        // Older QC orders may exist, so "first" is only required to be at or before the first
        // order made here.
        Assert.True(int.Parse(await Step("first") ?? "0") <= first);
        Assert.Equal((first + 1).ToString(), await Step($"next?key={first}"));
        Assert.Equal(first.ToString(), await Step($"previous?key={first + 1}"));
    }

    [Fact]
    public async Task ABodyTheControllerReadsItselfThatIsNotItsJsonIsRefusedWith400()
    {
        var client = await host.ManagerAsync();

        // DocEntry arrives as text where a number is expected, and the controller reads the body
        // itself.
        using var response = await client.PostAsync("/api/renriza/WorkOrders/header",
            new StringContent("{\"DocEntry\": \"not a number\"}", Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The 400 answer carries the error code InvalidRequest.
        Assert.Equal("InvalidRequest", (await WebHost.JsonAsync(response)).GetProperty("error").GetProperty("code").GetString());
    }

    [Fact]
    public async Task AtpLineForAnItemWithStockAndAnOrderAfterAStaleEngineRegistration()
    {
        // An engine registered as running for the company (as another server left it) that the pool adopts at
        // sign-in, and whose process then dies.
        var port = FreePort();
        // Starts the engine executable directly, not through the shell, on the free port and for
        // the test company. The returned Process is the engine itself.
        using var engine = Process.Start(new ProcessStartInfo(Path.GetFullPath(Engine), $"apiport={port} database={WebHost.Company}") { UseShellExecute = false })!;
        var client = await host.ManagerAsync();
        try
        {
            // Registers the engine as an external, active connection for the company, with zero
            // requests so far.
            await WebHost.ExecuteCompanySqlAsync("INSERT INTO {0}.\"BEASWEB_LEGACYAPI_CONNECTIONS\" (\"PORT\", \"COMPANYDB\", \"ISEXTERNAL\", \"ISACTIVE\", "
                + "\"CREATEDATE\", \"LASTACTIVITYAT\", \"TOTALREQUESTS\") VALUES (@port, @company, 'Y', 'Y', now(), now(), 0)", ("port", port), ("company", WebHost.Company));
            // Waits up to 150 × 200 ms, about 30 s, for the engine to accept connections on its
            // port.
            Assert.True(await WaitAsync(() => Task.FromResult(Listening(port))));
            // A sign-in to the company adopts the engines registered for it (the company's plain user, so that the
            // administrator's sessions stay within their limit).
            await WebHost.EnsurePlainUserAsync();
            // This sign-in should make the pool adopt the registered engine.
            using var plain = await host.SignInAsync("beas", "beas");
            // Waits until the legacy status view lists the engine's port, which shows the engine
            // was adopted.
            Assert.True(await WaitAsync(async () => (await client.GetStringAsync("/api/views/legacy-api/status")).Contains($"\"Port\":{port}")));
        }
        finally
        {
            // Kills the engine and its child processes even if a wait failed. What remains is a
            // registration whose process is gone, and the ATP read below must still answer.
            engine.Kill(entireProcessTree: true);
            await engine.WaitForExitAsync();
        }

        // Ten in stock, four ordered by a customer.
        var item = await CreateItemAsync(client);
        using var sap = await ServiceLayerAsync();
        // Receives 10 units of the new item into warehouse 01.
        await PostAsync(sap, "InventoryGenEntries", new { ItemCode = item, WarehouseCode = "01", Quantity = 10m });
        (await sap.PostAsJsonAsync("Orders", new { CardCode = "C1", DocDueDate = DateTime.Today.AddDays(3),
            DocumentLines = new[] { new { ItemCode = item, WarehouseCode = "01", Quantity = 4m, ShipDate = DateTime.Today.AddDays(3) } } }, Sap)).EnsureSuccessStatusCode();

        // Asks whether 5 units are available.
        using var response = await client.GetAsync($"/api/views/atp/{item}?quantity=5");

        Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
        var atp = await WebHost.JsonAsync(response);
        Assert.Equal(10m, atp.GetProperty("OnHand").GetDecimal());
        Assert.Equal(4m, atp.GetProperty("Committed").GetDecimal());
        // 10 on hand minus 4 committed leaves 6 available, and 5 ≤ 6, so Possible is true.
        Assert.Equal(6m, atp.GetProperty("Available").GetDecimal());
        Assert.True(atp.GetProperty("Possible").GetBoolean());
        var line = Assert.Single(atp.GetProperty("Lines").EnumerateArray());
        // The single line is the customer order: −4 units, which leaves a running balance of 10 −
        // 4 = 6.
        Assert.Equal((-4m, 6m), (line.GetProperty("Quantity").GetDecimal(), line.GetProperty("Balance").GetDecimal()));
    }

    [Fact]
    public async Task CostCalculationRunRollsTheComponentPriceUpThroughTheBillOfMaterials()
    {
        var client = await host.ManagerAsync();
        var (product, component) = (await CreateItemAsync(client), await CreateItemAsync(client));
        using var sap = await ServiceLayerAsync();
        // The component's price comes from its receipt into stock: 3 units at 2.50.
        await PostAsync(sap, "InventoryGenEntries", new { ItemCode = component, WarehouseCode = "01", Quantity = 3m, UnitPrice = 2.5m });
        // The bill of materials puts 4 units of the component into the product at position 10.
        using (var bom = await client.PostAsJsonAsync("/api/renriza/ItemMaterials", new { ItemCode = product, PositionId = 10, MaterialCode = component, InputQuantity = 4m }))
            Assert.True(bom.IsSuccessStatusCode, await bom.Content.ReadAsStringAsync());

        using var run = await client.GetAsync($"/api/views/calculation/calculate/{product}");

        Assert.True(run.StatusCode == HttpStatusCode.OK, await run.Content.ReadAsStringAsync());
        // The run's answer holds a JSON document as a string in Body, which is parsed a second
        // time here.
        var body = JsonDocument.Parse(Prop(await WebHost.JsonAsync(run), "Body").GetString()!).RootElement;
        var result = Assert.Single(body.GetProperty("value").EnumerateArray());
        Assert.Equal(product, result.GetProperty("ItemCode").GetString());
        // 4 units × 2.50 = 10 of material cost, rolled up from the component's receipt price.
        Assert.Equal(10m, result.GetProperty("MaterialCost").GetDecimal());
        Assert.Equal(1, result.GetProperty("Components").GetInt32());
    }

    /// <summary>The Service Layer spells its fields in PascalCase.</summary>
    private static readonly JsonSerializerOptions Sap = new();

    [Fact]
    public async Task BatchTraceTreeLeadsFromTheProductBatchToTheComponentBatchIssuedToItsWorkOrder()
    {
        var client = await host.ManagerAsync();
        var (product, component) = (await CreateItemAsync(client), await CreateItemAsync(client));
        // A random six-digit work order number, so traces from other runs do not join this one.
        var workOrder = Random.Shared.Next(100_000, 1_000_000);
        using var sap = await ServiceLayerAsync();
        // Component lot C1 received, two of it issued to the work order's position 1, which yields product lot P1.
        await PostAsync(sap, "InventoryGenEntries", new { ItemCode = component, WarehouseCode = "01", Quantity = 5m, BatchNumbers = new[] { new { BatchNumber = "C1", Quantity = 5m } } });
        // U_beas_belnrid and U_beas_belposid tag the issue of C1 with the work order and its
        // position 1. The product receipt below carries the same tags.
        await PostAsync(sap, "InventoryGenExits", new { ItemCode = component, WarehouseCode = "01", Quantity = 2m, U_beas_belnrid = workOrder, U_beas_belposid = 1,
            BatchNumbers = new[] { new { BatchNumber = "C1", Quantity = 2m } } });
        await PostAsync(sap, "InventoryGenEntries", new { ItemCode = product, WarehouseCode = "01", Quantity = 1m, U_beas_belnrid = workOrder, U_beas_belposid = 1,
            BatchNumbers = new[] { new { BatchNumber = "P1", Quantity = 1m } } });

        // The start lookup finds exactly one entry for product lot P1 and supplies the SysNumber
        // the trace needs.
        var start = Assert.Single((await WebHost.JsonAsync(await client.GetAsync($"/api/views/batch-tracing/start?itemCode={product}&distNumber=P1"))).EnumerateArray());
        // Traces in the madeFrom direction across all areas, going from the product lot back to
        // what it was made from.
        using var response = await client.PostAsJsonAsync("/api/views/batch-tracing",
            new { ItemCode = product, DistNumber = "P1", SysNumber = Prop(start, "SysNumber").GetInt32(), Direction = "madeFrom", Area = "all" });

        Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
        var nodes = Prop(await WebHost.JsonAsync(response), "Nodes").EnumerateArray().ToList();
        // Two nodes: product lot P1 at level 0 and component lot C1 at level 1.
        Assert.Equal(2, nodes.Count);
        var child = nodes.Single(n => Prop(n, "Level").GetInt32() == 1);
        Assert.Equal((component, "C1", 2m), (Prop(child, "ItemCode").GetString(), Prop(child, "DistNumber").GetString(), Prop(child, "Quantity").GetDecimal()));
        // The child's ParentNodeId is the root's NodeId.
        Assert.Equal(Prop(nodes.Single(n => Prop(n, "Level").GetInt32() == 0), "NodeId").GetString(), Prop(child, "ParentNodeId").GetString());
    }

    [Fact]
    public async Task SalesOrderToProductionTakesItsOwnPagingAndFiltersTheLinesByShipDate()
    {
        var client = await host.ManagerAsync();
        // A made-to-order item: procurement "M", disposition "A", tree type "N".
        var item = "V" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = item, ItemName = "Made to order", ProcurementMethod = "M", Disposition = "A", TreeType = "N" })).EnsureSuccessStatusCode();
        using var sap = await ServiceLayerAsync();
        // PostAsync wraps this line in a one-line order that ships on 2030-06-15.
        await PostAsync(sap, "Orders", new { ItemCode = item, Quantity = 3m, WarehouseCode = "01", ShipDate = new DateTime(2030, 6, 15) });

        // Returns TotalCount for the item, with the view's own top/skip paging and the given date
        // filter appended.
        async Task<int> Lines(string dates)
        {
            using var response = await client.GetAsync($"/api/views/sales-order-to-production?itemCodes={item}&top=10&skip=0{dates}");
            Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
            return Prop(await WebHost.JsonAsync(response), "TotalCount").GetInt32();
        }

        Assert.Equal(1, await Lines(""));
        // A range of exactly the ship date includes the line, so both bounds are inclusive.
        Assert.Equal(1, await Lines("&dateFrom=2030-06-15&dateTo=2030-06-15"));
        // Starting one day after the ship date leaves the line out, and so does ending one day
        // before it.
        Assert.Equal(0, await Lines("&dateFrom=2030-06-16"));
        Assert.Equal(0, await Lines("&dateTo=2030-06-14"));
    }

    [Fact]
    public async Task OpenPurchaseOrderLinesListTheOpenQuantityOfALineWithoutVendorReference()
    {
        var client = await host.ManagerAsync();
        var item = await CreateItemAsync(client);
        using var sap = await ServiceLayerAsync();
        (await sap.PostAsJsonAsync("PurchaseOrders", new { CardCode = "S1", DocType = "I",
            DocumentLines = new[] { new { ItemCode = item, WarehouseCode = "01", Quantity = 7m } } }, Sap)).EnsureSuccessStatusCode();

        // An OData $filter on ItemCode picks only this test's item.
        using var response = await client.GetAsync($"/api/renriza/OpenPurchaseOrderLines?$filter=ItemCode eq '{item}'");

        Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
        var line = Assert.Single(Prop(await WebHost.JsonAsync(response), "value").EnumerateArray());
        // The whole ordered quantity of 7 is still open, since nothing has been received against
        // it.
        Assert.Equal(7m, Prop(line, "OpenQuantity").GetDecimal());
    }

    [Fact]
    public async Task WoReservationStocksForABomLineAnswersWithItsRows()
    {
        var client = await host.ManagerAsync();

        // An item that does not exist still answers 200, with an empty value list.
        using var response = await client.GetAsync("/api/renriza/WoReservationStocks?itemCode=NO-SUCH-ITEM&workOrderId=1&positionId=10&bomLineId=10&version=0&warehouseCode=01");

        Assert.True(response.StatusCode == HttpStatusCode.OK, await response.Content.ReadAsStringAsync());
        Assert.Empty(Prop(await WebHost.JsonAsync(response), "value").EnumerateArray());
    }

    /// <summary>An inventory document of one line, posted to the Service Layer stand-in.</summary>
    private static async Task PostAsync(HttpClient sap, string entity, object line)
    {
        // Wraps the single line in a DocumentLines array and serializes it with the Sap options,
        // so property names go out as written.
        using var response = await sap.PostAsJsonAsync(entity, new { DocumentLines = new[] { line } }, Sap);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
    }

    private static string Key(JsonElement navigation) => navigation.GetProperty("key").GetString()!;

    /// <summary>
    /// Returns the first property whose name matches ignoring case. It throws when no property
    /// matches.
    /// </summary>
    private static JsonElement Prop(JsonElement element, string name) =>
        element.EnumerateObject().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value;

    private static async Task<string> CreateItemAsync(HttpClient client)
    {
        var code = "V" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = code, ItemName = "View job item" })).EnsureSuccessStatusCode();
        return code;
    }

    /// <summary>A client of the Service Layer stand-in, signed in to the company (its B1SESSION cookie kept).</summary>
    private static async Task<HttpClient> ServiceLayerAsync()
    {
        // The Login call's session cookie stays in this client and signs in every later request it
        // makes. Callers dispose the client.
        var sap = new HttpClient { BaseAddress = new Uri(ServiceLayer) };
        (await sap.PostAsJsonAsync("Login", new { CompanyDB = WebHost.Company, UserName = "manager", Password = "manager" })).EnsureSuccessStatusCode();
        return sap;
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick a free loopback port. The listener is stopped again so the
        // engine can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// True when a TCP connection to the loopback port succeeds, false when the connection is
    /// refused.
    /// </summary>
    private static bool Listening(int port)
    {
        try
        {
            using var tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>
    /// Tries the condition up to 150 times, 200 ms apart, which is about 30 s plus the time the
    /// checks take. Returns false if it never holds.
    /// </summary>
    private static async Task<bool> WaitAsync(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 150; i++)
        {
            if (await condition()) return true;
            await Task.Delay(200);
        }
        return false;
    }
}
