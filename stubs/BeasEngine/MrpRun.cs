// Stand-in for one MRP run of beas.exe (`beas.exe mrpcalc=<scenario> database=<company> user=<u> pw=<p>`, started
// by MrpRunLauncher): a plain material requirements planning over the scenario's items (BEAS_MRP_PLANUNG: item
// range ITEMCODE_VON..ITEMCODE_BIS, item groups FILTER_ITMGRP, sales/purchase items FILTER_SALESITEM/_PURCHASEITEM,
// warehouses WHSCODES, horizon LIEFERDATUM_BIS or LIEFERDATUM_BIS_DATE days,
// ONLY_WITH_REQUIREMENTS). Per item, level by level through the bills of materials: stock, open demands and
// receipts in date order; where the balance falls below the minimum stock an order proposal covers it (at least
// the minimum order quantity, in multiples of the order multiple), and a proposal of a manufactured item passes
// its components' quantities down as demand, its lead time earlier. Writes the result rows (BEAS_MRP, proposals
// per week in KW1..KW18) and the movements behind them (BEAS_MRP_DETAIL), and sets the scenario's STATUSINFO:
// left at "starting" when the run is refused (unknown user), then progress, then "ok" (MrpCalculationService).
namespace BeasEngineStandIn;

internal static class MrpRun
{
    private const string Scenarios = "BEAS_MRP_PLANUNG";
    private const int Weeks = 18;

    public static async Task<int> RunAsync(string? server, string company, int scenarioNr, string user)
    {
        await using var db = await CompanyDb.OpenAsync(server, company);
        if (db == null)
        {
            Console.Error.WriteLine("beas stand-in MRP: no company database (set BEAS_ENGINE_CONNECTION); nothing was calculated.");
            return 3;
        }
        var scenario = (await db.QueryAsync($"SELECT * FROM \"{Scenarios}\" WHERE \"NR\" = @n", ("n", scenarioNr))).FirstOrDefault();
        if (scenario == null)
        {
            Console.Error.WriteLine($"beas stand-in MRP: scenario {scenarioNr} does not exist in {company}.");
            return 4;
        }
        // The run logs on as the DI API user; a user the company does not know is refused before the run starts.
        if (await db.HasAsync("OUSR", "USER_CODE")
            && await db.ScalarAsync("SELECT 1 FROM \"OUSR\" LIMIT 1") != null
            && await db.ScalarAsync("SELECT 1 FROM \"OUSR\" WHERE upper(\"USER_CODE\") = upper(@u)", ("u", user)) == null)
        {
            Console.Error.WriteLine($"beas stand-in MRP: logon refused, user '{user}' does not exist in {company}.");
            await ProtocolAsync(db, 1, "logon", $"Logon refused: user '{user}' does not exist (MRP scenario {scenarioNr}).", user);
            return 5;
        }

        try
        {
            await StatusAsync(db, scenarioNr, "running: reading data");
            var (results, details) = await PlanAsync(db, scenario);
            await StatusAsync(db, scenarioNr, $"running: writing {results.Count} items");
            await WriteAsync(db, scenarioNr, results, details);
            await db.UpdateAsync(Scenarios, new Dictionary<string, object?> { ["STATUSINFO"] = "ok", ["LETZTEBERECHNUNG"] = DateTime.Now },
                "\"NR\" = @n", ("n", scenarioNr));
            Console.WriteLine($"beas stand-in MRP: scenario {scenarioNr} of {company} calculated, {results.Count} items.");
            await ProtocolAsync(db, 3, "MRP", $"MRP scenario {scenarioNr} calculated: {results.Count} items.", user);
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"beas stand-in MRP: scenario {scenarioNr} failed: {e}");
            var text = "error: " + e.Message;
            await StatusAsync(db, scenarioNr, text.Length > 50 ? text[..50] : text);
            return 1;
        }
    }

    /// <summary>A row in the company's beas log (BEAS_PROTOKOLL), where the web API points for a refused run.</summary>
    private static async Task ProtocolAsync(CompanyDb db, int priority, string area, string text, string user)
    {
        if (!await db.HasAsync("BEAS_PROTOKOLL", "NR")) return;
        await db.InsertAsync("BEAS_PROTOKOLL", new Dictionary<string, object?>
        {
            ["NR"] = await db.NextAsync("BEAS_PROTOKOLL", "NR"),
            ["PRIOR"] = priority,
            ["BEREICH"] = area,
            ["INFORMATION"] = text,
            ["DATUM"] = DateTime.Now,
            ["STATION"] = Environment.MachineName,
            ["CURRENTUSER"] = user,
        });
    }

    private static Task StatusAsync(CompanyDb db, int scenarioNr, string status) =>
        db.UpdateAsync(Scenarios, new Dictionary<string, object?> { ["STATUSINFO"] = status }, "\"NR\" = @n", ("n", scenarioNr));

    private sealed class ItemPlan
    {
        public required string ItemCode;
        public decimal OnHand, SalesDemand, ProductionOutflow, PurchaseInflow, ProductionInflow, OrderQuantity, Balance;
        public DateTime? RequirementDate, DeliveryDate, LastDate;
        public readonly decimal[] WeekProposals = new decimal[Weeks];
    }

    private static async Task<(List<(ItemPlan Plan, Dictionary<string, object?> Item)> Results, List<Dictionary<string, object?>> Details)> PlanAsync(
        CompanyDb db, Dictionary<string, object?> scenario)
    {
        var today = DateTime.Today;
        var horizon = scenario.Date("LIEFERDATUM_BIS")
                      ?? (scenario.Int("LIEFERDATUM_BIS_DATE") is > 0 and var days ? today.AddDays(days) : null);
        var warehouses = Planning.Warehouses(scenario.Text("WHSCODES"));
        var items = await Planning.ItemsAsync(db);
        var boms = await Planning.BomsAsync(db);
        var onHand = await Planning.OnHandAsync(db, warehouses);
        var groups = Planning.Warehouses(scenario.Text("FILTER_ITMGRP"));
        var movements = (await Planning.MovementsAsync(db, warehouses, horizon)).ToLookup(m => m.ItemCode);

        var planned = items.Keys.Where(c => Planning.InRange(c, scenario.Text("ITEMCODE_VON"), scenario.Text("ITEMCODE_BIS")))
            .Where(c => items[c].Text("InvntItem") != "N")
            .Where(c => groups.Count == 0 || groups.Contains(items[c].Text("ItmsGrpCod")))
            .Where(c => scenario.Int("FILTER_SALESITEM") != 1 || items[c].Text("SellItem") == "Y")
            .Where(c => scenario.Int("FILTER_PURCHASEITEM") != 1 || items[c].Text("PrchseItem") == "Y")
            .ToHashSet(StringComparer.Ordinal);
        var levels = Levels(planned, boms);
        var dependent = new Dictionary<string, List<Movement>>(StringComparer.Ordinal);
        var weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        var results = new List<(ItemPlan, Dictionary<string, object?>)>();
        var details = new List<Dictionary<string, object?>>();

        foreach (var code in planned.OrderBy(c => levels[c]).ThenBy(c => c, StringComparer.Ordinal))
        {
            var item = items[code];
            var events = movements[code].Concat(dependent.GetValueOrDefault(code) ?? []).OrderBy(m => m.Date).ThenBy(m => m.Quantity > 0 ? 0 : 1).ToList();
            var minLevel = item.Number("MinLevel");
            if (scenario.Int("ONLY_WITH_REQUIREMENTS") == 1 && !events.Any(e => e.Quantity < 0)) continue;
            var plan = new ItemPlan { ItemCode = code, OnHand = onHand.GetValueOrDefault(code) };
            if (events.Count == 0 && plan.OnHand == 0 && minLevel == 0) continue;

            var balance = plan.OnHand;
            var position = 0;
            details.Add(Detail(code, ++position, "L", "Stock", today, plan.OnHand, balance, null));
            var leadTime = item.Int("LeadTime");
            var make = item.Text("PrcrmntMtd") == "M" && boms.ContainsKey(code);
            foreach (var e in events.Append(new Movement(code, horizon ?? today, "E", 0, "", 0, 0, "", "End")))
            {
                if (e.Kind != "E")
                {
                    balance += e.Quantity;
                    switch (e.Kind)
                    {
                        case "A": plan.SalesDemand -= e.Quantity; break;
                        case "S" or "D": plan.ProductionOutflow -= e.Quantity; break;
                        case "B": plan.PurchaseInflow += e.Quantity; break;
                        case "F": plan.ProductionInflow += e.Quantity; break;
                    }
                    plan.LastDate = e.Date;
                    details.Add(Detail(code, ++position, e.Kind, e.Name, e.Date, e.Quantity, balance, e));
                }
                if (balance >= minLevel || (e.Kind != "E" && e.Quantity > 0)) continue;

                // Shortage: one proposal brings the balance back to the minimum stock.
                var need = minLevel - balance;
                var quantity = Math.Max(need, item.Number("MinOrdrQty"));
                if (item.Number("OrdrMulti") is > 0 and var multiple) quantity = Math.Ceiling(quantity / multiple) * multiple;
                var due = e.Date < today ? today : e.Date;
                plan.RequirementDate ??= due;
                plan.DeliveryDate ??= due;
                plan.OrderQuantity += quantity;
                plan.WeekProposals[Math.Clamp((int)((due - weekStart).TotalDays / 7), 0, Weeks - 1)] += quantity;
                balance += quantity;
                details.Add(Detail(code, ++position, "V", make ? "Proposal: work order" : "Proposal: purchase order", due, quantity, balance, null));
                if (!make) continue;
                var start = due.AddDays(-leadTime);
                foreach (var line in boms[code].Where(l => planned.Contains(l.Child)))
                    (dependent.TryGetValue(line.Child, out var list) ? list : dependent[line.Child] = [])
                        .Add(new Movement(line.Child, start < today ? today : start, "D", -quantity * line.QuantityPer, "MRP", 0, 0, "",
                            $"Demand of proposal {code}"));
            }
            plan.Balance = plan.OnHand + plan.PurchaseInflow + plan.ProductionInflow - plan.SalesDemand - plan.ProductionOutflow;
            results.Add((plan, item));
        }
        return (results, details);
    }

    /// <summary>Low-level code: an item comes after every item whose bill of materials holds it.</summary>
    private static Dictionary<string, int> Levels(HashSet<string> items, Dictionary<string, List<BomLine>> boms)
    {
        var levels = items.ToDictionary(i => i, _ => 0, StringComparer.Ordinal);
        for (var pass = 0; pass < 50; pass++)
        {
            var changed = false;
            foreach (var (parent, lines) in boms)
            {
                if (!levels.TryGetValue(parent, out var level)) continue;
                foreach (var line in lines)
                    if (levels.TryGetValue(line.Child, out var childLevel) && childLevel <= level)
                    {
                        levels[line.Child] = level + 1;
                        changed = true;
                    }
            }
            if (!changed) break;
        }
        return levels;
    }

    private static Dictionary<string, object?> Detail(string itemCode, int position, string kind, string name, DateTime date,
        decimal quantity, decimal balance, Movement? movement) => new()
    {
        ["ItemCode"] = itemCode,
        ["Version"] = "",
        ["POS"] = position,
        ["ART"] = kind,
        ["Name"] = name.Length > 100 ? name[..100] : name,
        ["DATUM"] = date,
        ["BEDARFSDATUM"] = date,
        ["OnHand"] = kind == "L" ? quantity : null,
        ["ONHAND2"] = balance,
        ["AUFTRAG_ABGANG"] = kind == "A" ? -quantity : null,
        ["FERTIGUNG_ABGANG"] = kind is "S" or "D" ? -quantity : null,
        ["BESTELLUNG_ZUGANG"] = kind is "B" or "V" ? quantity : null,
        ["FERTIGUNG_ZUGANG"] = kind == "F" ? quantity : null,
        ["DemandQty"] = quantity < 0 ? -quantity : null,
        ["DocType"] = movement?.DocType is { Length: 1 } t ? t : null,
        ["DocEntry"] = movement?.DocEntry is > 0 and var d ? d : null,
        ["LineNum"] = movement?.DocEntry > 0 ? movement.LineNum : null,
        ["WhsCode"] = movement?.WhsCode is { Length: > 0 } w ? w : null,
        ["BELNR_ID"] = movement?.DocType == "WO" ? movement.DocEntry : null,
        ["BELPOS_ID"] = movement?.DocType == "WO" ? movement.LineNum : null,
    };

    private static async Task WriteAsync(CompanyDb db, int scenarioNr, List<(ItemPlan Plan, Dictionary<string, object?> Item)> results,
        List<Dictionary<string, object?>> details)
    {
        await using var transaction = await db.BeginAsync();
        if (await db.HasAsync("BEAS_MRP", "NR", "ItemCode"))
        {
            await db.ExecuteAsync("DELETE FROM \"BEAS_MRP\" WHERE \"NR\" = @n", ("n", scenarioNr));
            foreach (var (plan, item) in results)
            {
                var row = new Dictionary<string, object?>
                {
                    ["NR"] = scenarioNr,
                    ["ItemCode"] = plan.ItemCode,
                    ["ItemVersion"] = "",
                    ["OnHand"] = plan.OnHand,
                    ["SALDO"] = plan.Balance,
                    ["MinLevel"] = item.Number("MinLevel"),
                    ["MaxLevel"] = item.Number("MaxLevel"),
                    ["ReorderQty"] = item.Number("ReorderQty"),
                    ["AUFTRAEGE"] = plan.SalesDemand,
                    ["FERTIGUNG_ABGANG"] = plan.ProductionOutflow,
                    ["BESTELLUNGEN"] = plan.PurchaseInflow,
                    ["FERTIGUNG_ZUGANG"] = plan.ProductionInflow,
                    ["AUFTRAGSMENGE"] = plan.OrderQuantity,
                    ["RESERVATION"] = 0m,
                    ["Price"] = item.Number("AvgPrice") is > 0 and var avg ? avg : item.Number("LastPurPrc"),
                    ["Currency"] = item.Text("LastPurCur") is { Length: > 0 } c ? c : null,
                    ["CardCode"] = item.Text("CardCode") is { Length: > 0 } card ? card : null,
                    ["LeadTime"] = item.Int("LeadTime"),
                    ["LIEFERDATUM"] = plan.DeliveryDate,
                    ["BEDARFSDATUM"] = plan.RequirementDate,
                    ["LETZTESDATUM"] = plan.LastDate,
                    ["UNTERSCHREITUNG"] = plan.RequirementDate != null ? "J" : "N",
                    // Every row is an item the scenario's own filters select (planned directly, not only reached
                    // through a bill of materials), which the MRP results and dashboard read as DIRECT_ITEM = 1.
                    ["DIRECT_ITEM"] = 1,
                };
                for (var w = 0; w < Weeks; w++) row[$"KW{w + 1}"] = plan.WeekProposals[w];
                await db.InsertAsync("BEAS_MRP", row);
            }
        }
        if (await db.HasAsync("BEAS_MRP_DETAIL", "NR", "ItemCode", "POS"))
        {
            await db.ExecuteAsync("DELETE FROM \"BEAS_MRP_DETAIL\" WHERE \"NR\" = @n", ("n", scenarioNr));
            var planned = results.Select(r => r.Plan.ItemCode).ToHashSet(StringComparer.Ordinal);
            foreach (var detail in details.Where(d => planned.Contains((string)d["ItemCode"]!)))
            {
                detail["NR"] = scenarioNr;
                await db.InsertAsync("BEAS_MRP_DETAIL", detail);
            }
        }
        await transaction.CommitAsync();
    }
}
