/*
 * Reads journal rows as DTOs without tracking, fills single-journal detail views with parsed
 * protocol data and lookups, and builds a price history from goods receipt lines. GetByKeyAsync
 * parses the tab-separated Protokoll text and the ProtokollJson sections. If the JSON yields no
 * sections, it derives them from the text lines. The final sections then drive the warehouse-name
 * lookup. GetPriceHistoryAsync lists receipts for the journal's work order, position and operation
 * in date order, flags the one the journal booked, and links each receipt to a journal row booked
 * against it.
 */
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BeasJournal;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BeasJournals;

public class BeasJournalsService(BeasDbContext beasContext) : IBeasJournalsRepository
{
    /// <summary>
    /// Case-insensitive matching lets a JSON key such as "sections" bind to ProtokollRoot.Sections.
    /// </summary>
    private static readonly JsonSerializerOptions ProtokollJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Section titles are compared with exact, case-sensitive equality in GetReceiptWarehouseCode.
    /// </summary>
    private const string AssemblyReceiptSection = "Assembly receipt";
    private const string ReceiptSection = "receipt";

    /// <summary>
    /// The mapper is applied as an expression, so callers can still add filters and paging that run
    /// in the database. None of the fields that GetByKeyAsync fills afterwards are set here.
    /// </summary>
    public IQueryable<BeasJournalDto> Get()
    {
        return beasContext.BeasJournals.AsNoTracking().Select(BeasJournalMapper.FromDbToDto);
    }

    public async Task<BeasJournalDto?> GetByKeyAsync(int docEntry)
    {
        var row = await beasContext.BeasJournals.AsNoTracking().FirstOrDefaultAsync(j => j.DocEntry == docEntry);
        if (row == null)
        {
            return null;
        }

        // The mapper is an expression tree, so it is compiled before it can be used on a row that
        // is already in memory.
        var dto = ExpressionCompileCache.CompileCached(BeasJournalMapper.FromDbToDto)(row);
        dto.ProtokollLines = ParseProtokoll(row.Protokoll);
        dto.Sections = ParseProtokollJson(row.ProtokollJson);
        // Falls back to sections built from the legacy text lines when the JSON is missing,
        // malformed or empty.
        if (dto.Sections.Count == 0)
        {
            dto.Sections = LegacyProtokollMapper.ToSections(dto.ProtokollLines);
        }

        var schema = await GetSchemaHeaderAsync(row);
        // The result has three states: null when there is no header or its value is null, true
        // only for 1, and false for any other number such as 0 or 2.
        dto.ClosingCalculation = schema?.CloseCalculation is not null
            ? schema.CloseCalculation == 1
            : null;
        dto.CalculationSchema = schema?.SchemaId;
        // Uses the final sections, so sections derived from the legacy text can also supply the
        // warehouse.
        dto.WarehouseName = await GetWarehouseNameAsync(dto.Sections);

        return dto;
    }

    public async Task<BeasJournalPriceHistoryDto?> GetPriceHistoryAsync(int docEntry)
    {
        var journal = await beasContext.BeasJournals
            .AsNoTracking()
            .Where(j => j.DocEntry == docEntry)
            .Select(j => new
            {
                j.DocEntryRef,
                j.PositionId,
                j.PosId,
                j.BookingNumber,
                j.Type
            })
            .FirstOrDefaultAsync();

        if (journal == null)
        {
            return null;
        }

        var result = new BeasJournalPriceHistoryDto();

        // Without a work order reference there is nothing to match, so the result has no item and
        // no points.
        if (journal.DocEntryRef is null)
        {
            return result;
        }

        // Lines without a DocDate are excluded so that the date ordering and every point's Date
        // are defined.
        var receiptLines = await beasContext.GoodsReceiptLines
            .AsNoTracking()
            .Where(l => l.WoId == journal.DocEntryRef
                        && l.WoPosId == journal.PositionId
                        && l.WoOperationId == journal.PosId
                        && l.DocDate != null)
            .OrderBy(l => l.DocDate)
            .Select(l => new
            {
                l.DocEntry,
                l.ItemCode,
                l.DocDate,
                l.Price,
                l.Quantity
            })
            .ToListAsync();

        // Takes the earliest-dated non-blank code. It stays null when every line is blank or there
        // are no lines.
        result.ItemCode = receiptLines
            .Select(l => l.ItemCode)
            .FirstOrDefault(c => !string.IsNullOrWhiteSpace(c));

        if (result.ItemCode is not null)
        {
            var item = await beasContext.Items
                .AsNoTracking()
                .Where(i => i.ItemCode == result.ItemCode)
                .Select(i => new { i.InventoryUoMCode, i.ItemName })
                .FirstOrDefaultAsync();

            result.Uom = item?.InventoryUoMCode;
            result.ItemName = item?.ItemName;
        }

        var journalByReceipt = await GetJournalsByReceiptAsync(
            journal.DocEntryRef,
            journal.PositionId,
            journal.PosId,
            journal.Type,
            receiptLines.Select(l => l.DocEntry).Distinct().ToList());

        // A missing price or quantity becomes 0. IsCurrent compares the receipt's DocEntry with
        // the journal's BookingNumber.
        result.Points = receiptLines.Select(l => new PricePointDto
        {
            Date = l.DocDate,
            Price = l.Price ?? 0m,
            Quantity = l.Quantity ?? 0m,
            IsCurrent = journal.BookingNumber.HasValue && l.DocEntry == journal.BookingNumber.Value,
            JournalDocEntry = journalByReceipt.TryGetValue(l.DocEntry, out var journalDocEntry)
                ? journalDocEntry
                : null
        }).ToList();

        return result;
    }

    private async Task<Dictionary<int, int>> GetJournalsByReceiptAsync(
        int? docEntryRef,
        int? positionId,
        int? posId,
        string? type,
        List<int> receiptDocEntries)
    {
        // Returns early so no query is built with an empty Contains list.
        if (receiptDocEntries.Count == 0)
        {
            return [];
        }

        var journals = await beasContext.BeasJournals
            .AsNoTracking()
            .Where(j => j.DocEntryRef == docEntryRef
                        && j.PositionId == positionId
                        && j.PosId == posId
                        && j.Type == type
                        && j.BookingNumber != null
                        && receiptDocEntries.Contains(j.BookingNumber!.Value))
            .Select(j => new
            {
                j.DocEntry,
                j.BookingNumber
            })
            .ToListAsync();

        // Several journals can book the same receipt, and the lowest DocEntry wins. For example,
        // journals 40 and 37 both booking receipt 12 give 12 → 37.
        return journals
            .GroupBy(j => j.BookingNumber!.Value)
            .ToDictionary(g => g.Key, g => g.Min(j => j.DocEntry));
    }

    private async Task<string?> GetWarehouseNameAsync(List<ProtokollSectionDto> sections)
    {
        var code = GetReceiptWarehouseCode(sections);
        if (string.IsNullOrWhiteSpace(code))
        {
            return null;
        }

        return await beasContext.Warehouses
            .AsNoTracking()
            .Where(w => w.WhsCode == code)
            .Select(w => w.WhsName)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Checks in order: the Warehouse field of "Assembly receipt", then the Warehouse field of
    /// "receipt", then the first value of the first row of "receipt". Blank or whitespace-only
    /// fields are skipped.
    /// </summary>
    internal static string? GetReceiptWarehouseCode(List<ProtokollSectionDto> sections)
    {
        var assemblySection = sections.FirstOrDefault(s => s.Title == AssemblyReceiptSection);
        var warehouse = assemblySection?.Fields?.GetValueOrDefault("Warehouse")?.Trim();
        if (!string.IsNullOrWhiteSpace(warehouse))
        {
            return warehouse;
        }

        var receiptSection = sections.FirstOrDefault(s => s.Title == ReceiptSection);
        warehouse = receiptSection?.Fields?.GetValueOrDefault("Warehouse")?.Trim();
        if (!string.IsNullOrWhiteSpace(warehouse))
        {
            return warehouse;
        }

        var value = receiptSection?.Rows?.FirstOrDefault()?.Values?.FirstOrDefault();
        if (value is null)
        {
            return null;
        }

        // Keeps the text before the first '(': "WH01 (Main)" gives "WH01". A value without '(' is
        // only trimmed.
        return value.Split('(', 2)[0].Trim();
    }

    private async Task<SchemaHeaderValues?> GetSchemaHeaderAsync(BeasJournalDB journal)
    {
        // UserField2 must parse as an integer calculation number. Otherwise, as with a missing
        // reference or position, no schema is looked up.
        if (journal.DocEntryRef is null
            || journal.PositionId is null
            || !int.TryParse(journal.UserField2, out var calcNumberId))
        {
            return null;
        }

        var header = await beasContext.PostCalcSchemaHeaders
            .AsNoTracking()
            .Where(h => h.DocEntryRef == journal.DocEntryRef
                        && h.PositionId == journal.PositionId
                        && h.CalcNumberId == calcNumberId)
            .Select(h => new SchemaHeaderValues
            {
                CloseCalculation = h.CloseCalculation,
                SchemaId = h.SchemaId
            })
            .FirstOrDefaultAsync();

        return header;
    }

    private sealed class SchemaHeaderValues
    {
        public int? CloseCalculation { get; set; }
        public string? SchemaId { get; set; }
    }

    private static List<ProtokollSectionDto> ParseProtokollJson(string? protokollJson)
    {
        if (string.IsNullOrWhiteSpace(protokollJson))
        {
            return [];
        }

        try
        {
            // Invalid JSON is caught and returns an empty list, which makes the caller fall back
            // to the legacy text. A null root or null Sections also yields an empty list.
            var root = JsonSerializer.Deserialize<ProtokollRoot>(protokollJson, ProtokollJsonOptions);
            return root?.Sections ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    private static List<ProtokollLineDto> ParseProtokoll(string? protokoll)
    {
        if (string.IsNullOrWhiteSpace(protokoll))
        {
            return [];
        }

        var result = new List<ProtokollLineDto>();
        // Each non-empty line holds a level, a type and optional fields, separated by tabs. For
        // example, "2\tItem\tA\tB" becomes Level 2, Type "Item", Fields ["A","B"]. A trailing '\r'
        // is removed by Trim.
        foreach (var rawLine in protokoll.Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = rawLine.Split('\t');
            // Lines with fewer than two parts or a non-integer level are skipped silently.
            if (parts.Length < 2 || !int.TryParse(parts[0], out var level))
            {
                continue;
            }

            var type = parts[1].Trim();
            var fields = parts.Length > 2
                ? parts[2..].Select(f => f.Trim()).ToArray()
                : [];

            result.Add(new ProtokollLineDto
            {
                Level = level,
                Type = type,
                Fields = fields
            });
        }

        return result;
    }

    /// <summary>
    /// Matches the root object of the JSON. Sections default to an empty list when the key is
    /// absent.
    /// </summary>
    private sealed class ProtokollRoot
    {
        public List<ProtokollSectionDto> Sections { get; set; } = [];
    }
}
