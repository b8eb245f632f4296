/*
 * Builds the list of alternative items for an item in an MRP scenario from two sources: a
 * tab-separated script on the item bom line that a work order bom line was copied from, and the
 * item's SAP alternatives. GetAsync loads and parses the script, reads the SAP alternatives and
 * merges their item codes case-insensitively. It then loads one aggregated planning row per code
 * and stamps each row with type, info and quantities, script lines first and SAP alternatives
 * second. A code found in both sources therefore ends with the SAP type, info and match, and keeps
 * the script quantity when the consumption per unit is zero.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Views.MrpAlternative;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Globalization;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.MrpAlternatives;

public partial class MrpAlternativesService : IMrpAlternativesRepository
{
    // source types of a contingency line
    internal const string TypeBom = "B"; // generated from a bom line script
    internal const string TypeSap = "A"; // from the SAP item alternatives

    // tab-separated contingency script columns
    private const char ScriptColumnSeparator = '\t';

    private readonly BeasDbContext beasContext;

    public MrpAlternativesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<IReadOnlyList<MrpAlternativeDto>> GetAsync(
        int scenarioId,
        string itemCode,
        MrpAlternativeBomLine? bomLine,
        CancellationToken cancellationToken)
    {
        // Stays empty when no bom line is given or no work order material matches, so only SAP
        // alternatives contribute.
        var script = new List<ScriptLine>();
        decimal consumptionPerUnit = 0;
        if (bomLine is not null)
        {
            // The group join can produce one row per matching item material; only the first is
            // used.
            var alternatives = await BomLineSource(bomLine).FirstOrDefaultAsync(cancellationToken);
            if (alternatives is not null)
            {
                consumptionPerUnit = alternatives.ConsumptionPerUnit;
                script = ParseScript(alternatives.Script, alternatives.MaterialCode, consumptionPerUnit);
            }
        }

        var sapAlternatives = await SapAlternatives(itemCode).ToListAsync(cancellationToken);

        // Script codes are already trimmed, SAP codes are not, so " X" and "x" can both survive
        // here; RowsOf trims before comparing.
        var itemCodes = script.Select(line => line.ItemCode)
            .Concat(sapAlternatives.Select(alternative => alternative.ItemCode))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Skips the planning query entirely when neither source yields a code.
        if (itemCodes.Count == 0) return Array.Empty<MrpAlternativeDto>();

        // Only codes with MRP details in this scenario get a row; any other code is dropped from
        // the result without notice.
        var rows = await Rows(scenarioId, itemCodes).ToListAsync(cancellationToken);

        foreach (var line in script)
        {
            foreach (var row in RowsOf(rows, line.ItemCode))
            {
                row.Type = TypeBom;
                row.Info = line.Info;
                row.NewQuantity = line.Quantity;
                row.Qty = line.Quantity;
            }
        }

        foreach (var alternative in sapAlternatives)
        {
            foreach (var row in RowsOf(rows, alternative.ItemCode))
            {
                row.Type = TypeSap;
                row.Info = alternative.Remarks;
                row.Match = alternative.Match;
                // Match is treated as a percentage of the consumption per unit, e.g. consumption 4
                // and match 50 give 4 / 100 * 50 = 2; a null match gives 0.
                if (consumptionPerUnit != 0)
                {
                    row.NewQuantity = consumptionPerUnit / 100 * (alternative.Match ?? 0);
                    row.Qty = row.NewQuantity;
                }
            }
        }

        // Rows come back in the order the planning query returns them, not in script or
        // alternative order.
        return rows;
    }

    // the work order bom line with the contingency script of the item bom line it was copied from
    internal IQueryable<BomLineAlternatives> BomLineSource(MrpAlternativeBomLine bomLine) =>
        beasContext.WorkOrderMaterials.AsNoTracking()
            .Where(material => material.DocEntry == bomLine.WorkOrder
                && material.LineNumber == bomLine.Position
                && material.BomLineId == bomLine.BomLine)
            .Join(beasContext.WorkOrdersPositions.AsNoTracking(),
                material => new { material.DocEntry, material.LineNumber },
                position => new { position.DocEntry, position.LineNumber },
                (material, position) => new { material, position.ItemCode })
            .GroupJoin(beasContext.ItemMaterials.AsNoTracking(),
                joined => new { ItemCode = joined.ItemCode!, PositionId = joined.material.OriginalPositionId ?? joined.material.BomLineId },
                itemMaterial => new { itemMaterial.ItemCode, itemMaterial.PositionId },
                (joined, itemMaterials) => new { joined, itemMaterials })
            .SelectMany(j => j.itemMaterials.DefaultIfEmpty(), (j, itemMaterial) => new BomLineAlternatives
            {
                Script = itemMaterial != null ? itemMaterial.Scripts : null,
                ConsumptionPerUnit = j.joined.material.QuantityPer ?? 0,
                MaterialCode = j.joined.material.ItemCode ?? string.Empty
            });

    // one planning row per item of the scenario: stock, inflows and outflows summed over its lines
    internal IQueryable<MrpAlternativeDto> Rows(int scenarioId, List<string> itemCodes) =>
        beasContext.MrpDetails.AsNoTracking()
            .Where(detail => detail.ScenarioId == scenarioId && detail.ItemCode != null && itemCodes.Contains(detail.ItemCode))
            .GroupBy(detail => detail.ItemCode!)
            .Select(byItem => new
            {
                ItemCode = byItem.Key,
                Inventory = byItem.Max(detail => detail.OnHand),
                Inflow = byItem.Sum(detail => (detail.PurchaseInflow ?? 0) + (detail.ProductionInflow ?? 0)),
                Outflow = byItem.Sum(detail => (detail.SalesDemand ?? 0) + (detail.ProductionOutflow ?? 0)),
                Supplier = byItem.Max(detail => detail.Supplier)
            })
            .GroupJoin(beasContext.Items.AsNoTracking(), row => row.ItemCode, item => item.ItemCode, (row, items) => new { row, items })
            .SelectMany(j => j.items.DefaultIfEmpty(), (j, item) => new MrpAlternativeDto
            {
                ItemCode = j.row.ItemCode,
                ItemName = item != null ? item.ItemName : null,
                Uom = item != null ? item.InventoryUoMCode : null,
                DrawingNumber = item != null ? item.DrawingNumber : null,
                Inventory = j.row.Inventory,
                Inflow = j.row.Inflow,
                Outflow = j.row.Outflow,
                Balance = (j.row.Inventory ?? 0) + j.row.Inflow - j.row.Outflow,
                Supplier = j.row.Supplier
            });

    /// <summary>
    /// Selects every alternative whose original item equals itemCode, keeping the alternative item,
    /// its remarks and its match value, with no ordering applied.
    /// </summary>
    internal IQueryable<SapAlternative> SapAlternatives(string itemCode) =>
        beasContext.ItemAlternatives.AsNoTracking()
            .Where(alternative => alternative.OrigItem == itemCode)
            .Select(alternative => new SapAlternative
            {
                ItemCode = alternative.AltItem,
                Remarks = alternative.Remarks,
                Match = alternative.Match
            });

    // splits a tab-separated contingency script (item, info, quantity) into its contingency
    // lines and appends the original item as the last line unless the script already lists it
    internal static List<ScriptLine> ParseScript(string? script, string originalItem, decimal consumptionPerUnit)
    {
        // Splitting on '\n' and stripping a trailing '\r' handles both LF and CRLF scripts; blank
        // lines and lines with an empty first column are discarded.
        var lines = (script ?? string.Empty)
            .Split('\n')
            .Select(line => line.TrimEnd('\r'))
            .Where(line => line.Trim().Length > 0)
            .Select(ParseLine)
            .Where(line => line.ItemCode.Length > 0)
            .ToList();

        // For example, script "X\t\t3" with original "Y" and consumption 1.5 gives X with quantity
        // 3, then Y with quantity 1.5 and no info; if the script already lists "y", nothing is
        // appended.
        var original = (originalItem ?? string.Empty).Trim();
        if (original.Length > 0 && !lines.Any(line => string.Equals(line.ItemCode, original, StringComparison.OrdinalIgnoreCase)))
            lines.Add(new ScriptLine(original, Info: null, consumptionPerUnit));

        return lines;
    }

    private static ScriptLine ParseLine(string line)
    {
        // Columns after the third are ignored.
        string[] columns = line.Split(ScriptColumnSeparator);
        string info = columns.Length > 1 ? columns[1].Trim() : string.Empty;
        // Invariant culture means '.' is the decimal point; a missing or unparseable quantity
        // becomes 0.
        decimal quantity = columns.Length > 2 && decimal.TryParse(columns[2].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : 0;
        // An empty info column is stored as null so it reads the same as a missing one.
        return new ScriptLine(columns[0].Trim(), info.Length > 0 ? info : null, quantity);
    }

    /// <summary>
    /// Linear scan, case-insensitive, trimming the code on each comparison; called once per script
    /// line and SAP alternative.
    /// </summary>
    private static IEnumerable<MrpAlternativeDto> RowsOf(List<MrpAlternativeDto> rows, string itemCode) =>
        rows.Where(row => string.Equals(row.ItemCode, itemCode.Trim(), StringComparison.OrdinalIgnoreCase));

    // one parsed line of a bom line contingency script
    internal sealed record ScriptLine(string ItemCode, string? Info, decimal Quantity);

    // bom line fields needed to build the contingency lines
    internal sealed class BomLineAlternatives
    {
        /// <summary>
        /// Null when the work order material has no matching item bom line; ParseScript then yields
        /// only the original item.
        /// </summary>
        public string? Script { get; init; }

        /// <summary>
        /// The material's quantity per unit, 0 when unset, which disables the match-based
        /// quantities in GetAsync.
        /// </summary>
        public decimal ConsumptionPerUnit { get; init; }

        /// <summary>
        /// Empty when the material has no item code, in which case ParseScript appends no original
        /// line.
        /// </summary>
        public string MaterialCode { get; init; } = null!;
    }

    // one row of the sap item alternatives
    internal sealed class SapAlternative
    {
        /// <summary>
        /// The alternative item code, used to look up its planning row.
        /// </summary>
        public required string ItemCode { get; init; }

        public string? Remarks { get; init; }

        /// <summary>
        /// Percentage applied to the consumption per unit; null counts as 0.
        /// </summary>
        public decimal? Match { get; init; }
    }
}
