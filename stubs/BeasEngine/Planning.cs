// Stand-in for the planning data beas.exe's MRP and ATP read from the company: stock (OITW / OITM), the open
// demands and receipts of an item (sales order lines RDR1, purchase order lines POR1, work order positions
// BEAS_FTPOS, work order materials BEAS_FTSTL) and its bill of materials (BEAS_STL); plus the material cost of an
// item rolled up through its bill of materials. Sources whose tables the company lacks are left out.
using System.Globalization;

namespace BeasEngineStandIn;

/// <summary>One demand (negative quantity) or receipt (positive) of an item.</summary>
internal sealed record Movement(string ItemCode, DateTime Date, string Kind, decimal Quantity, string DocType,
    int DocEntry, int LineNum, string WhsCode, string Name);

internal sealed record BomLine(string Child, decimal QuantityPer);

internal static class Planning
{
    private const string Open = "COALESCE(CAST({0}\"ABGKZ\" AS text), 'N') NOT IN ('J', 'Y', '1', 'true')";

    /// <summary>Stock on hand of the items, in the warehouses given (all when none).</summary>
    public static async Task<Dictionary<string, decimal>> OnHandAsync(CompanyDb db, IReadOnlyCollection<string> warehouses)
    {
        var result = new Dictionary<string, decimal>(StringComparer.Ordinal);
        if (await db.HasAsync("OITW", "ItemCode", "WhsCode", "OnHand"))
        {
            foreach (var row in await db.QueryAsync("SELECT \"ItemCode\", SUM(COALESCE(\"OnHand\", 0)) AS \"OnHand\" FROM \"OITW\" " +
                                                    "WHERE cardinality(@w) = 0 OR \"WhsCode\" = ANY(@w) GROUP BY \"ItemCode\"",
                         ("w", warehouses.ToArray())))
                result[row.Text("ItemCode")] = row.Number("OnHand");
        }
        if (result.Count == 0 && warehouses.Count == 0 && await db.HasAsync("OITM", "ItemCode", "OnHand"))
        {
            foreach (var row in await db.QueryAsync("SELECT \"ItemCode\", \"OnHand\" FROM \"OITM\""))
                result[row.Text("ItemCode")] = row.Number("OnHand");
        }
        return result;
    }

    /// <summary>The open demands and receipts up to the horizon (all when null), oldest first.</summary>
    public static async Task<List<Movement>> MovementsAsync(CompanyDb db, IReadOnlyCollection<string> warehouses, DateTime? horizon)
    {
        var today = DateTime.Today;
        var list = new List<Movement>();

        async Task DocumentLinesAsync(string table, string kind, string docType, int sign, string name)
        {
            if (!await db.HasAsync(table, "DocEntry", "LineNum", "ItemCode", "OpenQty")) return;
            var date = await db.ColumnAsync(table, "ShipDate") is { } d ? $"\"{d}\"" : "NULL";
            var status = await db.ColumnAsync(table, "LineStatus") != null ? "COALESCE(\"LineStatus\", 'O') = 'O'" : "TRUE";
            var whs = await db.ColumnAsync(table, "WhsCode") != null ? "\"WhsCode\"" : "''";
            foreach (var row in await db.QueryAsync(
                         $"SELECT \"DocEntry\", \"LineNum\", \"ItemCode\", \"OpenQty\", {date} AS \"Date\", {whs} AS \"WhsCode\" FROM \"{table}\" " +
                         $"WHERE {status} AND COALESCE(\"OpenQty\", 0) > 0"))
                list.Add(new Movement(row.Text("ItemCode"), row.Date("Date") ?? today, kind, sign * row.Number("OpenQty"), docType,
                    row.Int("DocEntry"), row.Int("LineNum"), row.Text("WhsCode"), $"{name} {row.Int("DocEntry")}"));
        }

        await DocumentLinesAsync("RDR1", "A", "17", -1, "Sales order");
        await DocumentLinesAsync("POR1", "B", "22", 1, "Purchase order");

        if (await db.HasAsync("BEAS_FTPOS", "BELNR_ID", "BELPOS_ID", "ItemCode", "MENGE"))
        {
            var made = await db.ColumnAsync("BEAS_FTPOS", "GEL_MENGE") != null ? "COALESCE(\"GEL_MENGE\", 0)" : "0";
            var date = await db.ColumnAsync("BEAS_FTPOS", "LIEFERDATUM") != null ? "\"LIEFERDATUM\"" : "NULL";
            var whs = await db.ColumnAsync("BEAS_FTPOS", "WhsCode") != null ? "\"WhsCode\"" : "''";
            var open = await db.ColumnAsync("BEAS_FTPOS", "ABGKZ") != null ? string.Format(Open, "") : "TRUE";
            foreach (var row in await db.QueryAsync(
                         $"SELECT \"BELNR_ID\", \"BELPOS_ID\", \"ItemCode\", COALESCE(\"MENGE\", 0) - {made} AS \"Qty\", {date} AS \"Date\", " +
                         $"{whs} AS \"WhsCode\" FROM \"BEAS_FTPOS\" WHERE {open} AND COALESCE(\"MENGE\", 0) - {made} > 0"))
                list.Add(new Movement(row.Text("ItemCode"), row.Date("Date") ?? today, "F", row.Number("Qty"), "WO",
                    row.Int("BELNR_ID"), row.Int("BELPOS_ID"), row.Text("WhsCode"), $"Work order {row.Int("BELNR_ID")}/{row.Int("BELPOS_ID")}"));
        }

        if (await db.HasAsync("BEAS_FTSTL", "BELNR_ID", "BELPOS_ID", "ART1_ID")
            && (await db.ColumnAsync("BEAS_FTSTL", "TOTALQUANTITY_WHUNIT") ?? await db.ColumnAsync("BEAS_FTSTL", "MENGE_LAGER")) is { } qtyColumn)
        {
            var booked = await db.ColumnAsync("BEAS_FTSTL", "BookedQty") != null ? "COALESCE(m.\"BookedQty\", 0)" : "0";
            var date = await db.ColumnAsync("BEAS_FTSTL", "DELIVERYDATE") != null ? "m.\"DELIVERYDATE\"" : "NULL";
            var posDate = await db.ColumnAsync("BEAS_FTPOS", "ANFZEIT") != null ? "p.\"ANFZEIT\"" : "NULL";
            var whs = await db.ColumnAsync("BEAS_FTSTL", "WhsCode") != null ? "m.\"WhsCode\"" : "''";
            var open = await db.ColumnAsync("BEAS_FTSTL", "ABGKZ") != null ? string.Format(Open, "m.") : "TRUE";
            var posOpen = await db.ColumnAsync("BEAS_FTPOS", "ABGKZ") != null ? string.Format(Open, "p.") : "TRUE";
            foreach (var row in await db.QueryAsync(
                         $"SELECT m.\"BELNR_ID\", m.\"BELPOS_ID\", m.\"ART1_ID\", COALESCE(m.\"{qtyColumn}\", 0) - {booked} AS \"Qty\", " +
                         $"COALESCE({date}, {posDate}) AS \"Date\", {whs} AS \"WhsCode\" FROM \"BEAS_FTSTL\" m " +
                         "JOIN \"BEAS_FTPOS\" p ON p.\"BELNR_ID\" = m.\"BELNR_ID\" AND p.\"BELPOS_ID\" = m.\"BELPOS_ID\" " +
                         $"WHERE {open} AND {posOpen} AND COALESCE(m.\"{qtyColumn}\", 0) - {booked} > 0"))
                list.Add(new Movement(row.Text("ART1_ID"), row.Date("Date") ?? today, "S", -row.Number("Qty"), "WO",
                    row.Int("BELNR_ID"), row.Int("BELPOS_ID"), row.Text("WhsCode"), $"Material of work order {row.Int("BELNR_ID")}/{row.Int("BELPOS_ID")}"));
        }

        return list
            .Where(m => warehouses.Count == 0 || m.WhsCode.Length == 0 || warehouses.Contains(m.WhsCode))
            .Where(m => horizon == null || m.Date <= horizon)
            .OrderBy(m => m.Date).ThenBy(m => m.Quantity > 0 ? 0 : 1)
            .ToList();
    }

    /// <summary>Bill of materials per item: stock quantity of each component per one unit of the item.</summary>
    public static async Task<Dictionary<string, List<BomLine>>> BomsAsync(CompanyDb db)
    {
        var result = new Dictionary<string, List<BomLine>>(StringComparer.Ordinal);
        if (!await db.HasAsync("BEAS_STL", "ItemCode", "ART1_ID", "MENGE_VERBRAUCH")) return result;
        var per = await db.ColumnAsync("BEAS_STL", "MENGE_JE") != null ? "\"MENGE_JE\"" : "1";
        // A line the web client entered carries its quantity as entered (INPUT_QTY) until the consumption is set.
        var quantity = await db.ColumnAsync("BEAS_STL", "INPUT_QTY") != null
            ? "COALESCE(NULLIF(\"MENGE_VERBRAUCH\", 0), \"INPUT_QTY\", 0)" : "\"MENGE_VERBRAUCH\"";
        foreach (var row in await db.QueryAsync($"SELECT \"ItemCode\", \"ART1_ID\", {quantity} AS \"MENGE_VERBRAUCH\", {per} AS \"Per\" FROM \"BEAS_STL\""))
        {
            var perQuantity = row.Number("Per") is > 0 and var p ? p : 1m;
            if (row.Text("ART1_ID").Length == 0) continue;
            (result.TryGetValue(row.Text("ItemCode"), out var lines) ? lines : result[row.Text("ItemCode")] = [])
                .Add(new BomLine(row.Text("ART1_ID"), row.Number("MENGE_VERBRAUCH") / perQuantity));
        }
        return result;
    }

    public static async Task<Dictionary<string, Dictionary<string, object?>>> ItemsAsync(CompanyDb db)
    {
        var result = new Dictionary<string, Dictionary<string, object?>>(StringComparer.Ordinal);
        if (!await db.HasAsync("OITM", "ItemCode")) return result;
        foreach (var row in await db.QueryAsync("SELECT * FROM \"OITM\"")) result[row.Text("ItemCode")] = row;
        return result;
    }

    /// <summary>
    /// Material cost of one unit: the components' costs times their quantities for an item with a bill of
    /// materials, else its own price (average price, else last purchase price).
    /// </summary>
    public static decimal MaterialCost(string itemCode, Dictionary<string, Dictionary<string, object?>> items,
        Dictionary<string, List<BomLine>> boms, Dictionary<string, decimal> known, HashSet<string>? path = null)
    {
        if (known.TryGetValue(itemCode, out var cost)) return cost;
        path ??= new HashSet<string>(StringComparer.Ordinal);
        if (boms.TryGetValue(itemCode, out var lines) && path.Add(itemCode))
        {
            cost = lines.Sum(l => l.QuantityPer * MaterialCost(l.Child, items, boms, known, path));
            path.Remove(itemCode);
        }
        else if (items.TryGetValue(itemCode, out var item))
        {
            cost = item.Number("AvgPrice") is > 0 and var avg ? avg : item.Number("LastPurPrc");
        }
        known[itemCode] = Math.Round(cost, 6);
        return known[itemCode];
    }

    /// <summary>A list of codes (warehouses, item groups) as the scenario stores it: separated by commas, semicolons or spaces.</summary>
    public static IReadOnlyCollection<string> Warehouses(string? list) =>
        (list ?? "").Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(w => w.Trim('\'', '"')).Where(w => w.Length > 0).ToHashSet(StringComparer.Ordinal);

    public static bool InRange(string itemCode, string? from, string? to) =>
        (string.IsNullOrWhiteSpace(from) || string.CompareOrdinal(itemCode, from.Trim()) >= 0)
        && (string.IsNullOrWhiteSpace(to) || string.CompareOrdinal(itemCode, to.Trim()) <= 0);

    public static string Format(decimal value) => value.ToString("0.######", CultureInfo.InvariantCulture);
}
