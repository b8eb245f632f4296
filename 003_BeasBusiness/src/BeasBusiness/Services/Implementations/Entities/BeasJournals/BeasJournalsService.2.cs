/*
 * Reads journal entries without change tracking and turns them into DTOs. For a single journal it
 * also parses the plain-text protocol and the JSON protocol sections, looks up the matching
 * post-calculation schema header, and resolves a warehouse name from the parsed sections. The
 * price history follows the journal's work order, position and operation to the dated goods
 * receipt lines. It then links each receipt back to the earliest journal booked against it.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BeasJournal;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.Item;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Entities.BeasJournals;

public class BeasJournalsService(BeasDbContext beasContext) : IBeasJournalsRepository
{
    /// <summary>
    /// Section titles are compared to the parsed Title with ordinal, case-sensitive equality, so
    /// the casing here must match the JSON exactly.
    /// </summary>
    private const string AssemblyReceiptSection = "Assembly receipt";
    private const string ReceiptSection = "receipt";

    /// <summary>
    /// Case-insensitive binding lets JSON keys such as "sections" or "fields" fill the DTO
    /// properties regardless of casing.
    /// </summary>
    private static readonly JsonSerializerOptions ProtokollJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// The mapper is an expression, so the projection is translated into SQL and callers can still
    /// add filters before the query runs.
    /// </summary>
    public IQueryable<BeasJournalDto> Get() =>
        beasContext.BeasJournals.AsNoTracking()
            .Select(BeasJournalMapper.FromDbToDto);

    public async Task<BeasJournalDto?> GetByKeyAsync(int docEntry)
    {
        var journal = await beasContext.BeasJournals
            .AsNoTracking()
            .FirstOrDefaultAsync(j => j.DocEntry == docEntry);

        if (journal is null)
            return null;

        // The entity is already loaded, so the mapping expression is compiled and applied in
        // memory; the protocol-derived properties are filled afterwards.
        var dto = BeasJournalMapper.FromDbToDto.Compile()(journal);
        dto.ProtokollLines = ParseProtokoll(journal.Protokoll);
        dto.Sections = ParseProtokollJson(journal.ProtokollJson);
        var schemaHeader = await GetSchemaHeaderAsync(journal);
        // A header CloseCalculation of 1 gives true and any other stored value gives false. A
        // missing header or a null value leaves the flag null.
        dto.ClosingCalculation = schemaHeader?.CloseCalculation is not null
            ? schemaHeader.CloseCalculation == 1
            : null;
        dto.CalculationSchema = schemaHeader?.SchemaId;
        // This depends on the sections parsed above, so it must stay after the JSON parsing step.
        dto.WarehouseName = await GetWarehouseNameAsync(dto.Sections);

        return dto;
    }

    public async Task<BeasJournalPriceHistoryDto?> GetPriceHistoryAsync(int docEntry)
    {
        var journal = await beasContext.BeasJournals.AsNoTracking()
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
            return null;

        var result = new BeasJournalPriceHistoryDto();

        // A null return means the journal does not exist; a journal without a work order reference
        // gets an empty history instead.
        if (journal.DocEntryRef == null)
            return result;

        // Receipt lines are matched by work order (DocEntryRef), position and operation; lines
        // without a DocDate are skipped, and the rest are ordered oldest first.
        var points = await beasContext.GoodsReceiptLines
            .AsNoTracking()
            .Where(l =>
                l.WoId == journal.DocEntryRef &&
                l.WoPosId == journal.PositionId &&
                l.WoOperationId == journal.PosId &&
                l.DocDate != null)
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

        // Takes the code of the earliest line whose code is not blank, so a leading line with an
        // empty code does not hide a later one.
        result.ItemCode = points.Select(l => l.ItemCode).FirstOrDefault(c => !string.IsNullOrWhiteSpace(c));

        if (result.ItemCode != null)
        {
            var item = await beasContext.Items.AsNoTracking()
                .Where(i => i.ItemCode == result.ItemCode)
                .Select(i => new
                {
                    i.InventoryUoMCode,
                    i.ItemName
                })
                .FirstOrDefaultAsync();
            result.Uom = item?.InventoryUoMCode;
            result.ItemName = item?.ItemName;
        }

        // Several lines can belong to one receipt document, so duplicates are removed before the
        // journal lookup.
        var receiptDocEntries = points.Select(l => l.DocEntry).Distinct().ToList();
        var journalByReceipt = await GetJournalsByReceiptAsync(
            journal.DocEntryRef,
            journal.PositionId,
            journal.PosId,
            journal.Type,
            receiptDocEntries);

        // Missing prices or quantities become 0. A point is current when its receipt DocEntry
        // equals the journal's BookingNumber; for example, BookingNumber 500 marks every line of
        // receipt 500.
        result.Points = points.Select(l => new PricePointDto
        {
            Date = l.DocDate,
            Price = l.Price ?? 0,
            Quantity = l.Quantity ?? 0,
            IsCurrent = journal.BookingNumber is not null && l.DocEntry == journal.BookingNumber,
            JournalDocEntry = journalByReceipt.TryGetValue(l.DocEntry, out var jde) ? jde : null
        }).ToList();

        return result;
    }

    /// <summary>
    /// Maps each receipt DocEntry to the lowest journal DocEntry of the same reference, position,
    /// operation and type booked on it. For example, if journals 12 and 9 both book receipt 500,
    /// the map holds 500 → 9.
    /// </summary>
    private async Task<Dictionary<int, int>> GetJournalsByReceiptAsync(
        int? docEntryRef,
        int? positionId,
        int? posId,
        string? type,
        List<int> receiptDocEntries)
    {
        // With no receipts there is nothing to match, so the database query is skipped.
        if (receiptDocEntries.Count == 0)
            return new();

        var pairs = await beasContext.BeasJournals.AsNoTracking()
            .Where(j =>
                j.DocEntryRef == docEntryRef &&
                j.PositionId == positionId &&
                j.PosId == posId &&
                j.Type == type &&
                j.BookingNumber != null &&
                receiptDocEntries.Contains(j.BookingNumber!.Value))
            .Select(j => new { j.DocEntry, j.BookingNumber })
            .ToListAsync();

        return pairs
            .GroupBy(j => j.BookingNumber!.Value)
            .ToDictionary(g => g.Key, g => g.Min(j => j.DocEntry));
    }

    /// <summary>
    /// Returns null when no code can be derived or when no warehouse has that code.
    /// </summary>
    private async Task<string?> GetWarehouseNameAsync(List<ProtokollSectionDto> sections)
    {
        var code = GetReceiptWarehouseCode(sections);
        if (string.IsNullOrWhiteSpace(code))
            return null;

        return await beasContext.Warehouses
            .AsNoTracking()
            .Where(w => w.WhsCode == code)
            .Select(w => w.WhsName)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Prefers the Warehouse field of the assembly receipt section.
    /// </summary>
    internal static string? GetReceiptWarehouseCode(List<ProtokollSectionDto> sections)
    {
        // Im "Assembly receipt"-Abschnitt gilt nur das
        // Feld "Warehouse" — nie "Position-warehouse" oder von Material-Zeilen.
        var codeFromReceipt = sections.FirstOrDefault(s => s.Title == AssemblyReceiptSection)
            ?.Fields?.GetValueOrDefault("Warehouse")?.Trim();
        if (!string.IsNullOrWhiteSpace(codeFromReceipt))
            return codeFromReceipt;

        // As a fallback, takes the first value of the first row in the receipt section and keeps
        // the text before the first '('. For example, "A1 (x)" gives "A1".
        var firstDataLine = sections.FirstOrDefault(s => s.Title == ReceiptSection)
            ?.Rows?.FirstOrDefault()
            ?.Values?.FirstOrDefault();

        return firstDataLine?.Split('(')[0].Trim();
    }

    /// <summary>
    /// UserField2 must parse as an integer, which is used as the calculation number. For example,
    /// "3" selects CalcNumberId 3, while an empty or non-numeric value yields no header.
    /// </summary>
    private async Task<SchemaHeaderValues?> GetSchemaHeaderAsync(BeasJournalDB journal)
    {
        if (journal.DocEntryRef is null || journal.PositionId is null ||
            !int.TryParse(journal.UserField2, out var calcNumberId))
        {
            return null;
        }

        return await beasContext.PostCalcSchemaHeaders
            .AsNoTracking()
            .Where(h =>
                h.DocEntryRef == journal.DocEntryRef &&
                h.PositionId == journal.PositionId &&
                h.CalcNumberId == calcNumberId)
            .Select(h => new SchemaHeaderValues
            {
                CloseCalculation = h.CloseCalculation,
                SchemaId = h.SchemaId
            })
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Blank text, malformed JSON, a JSON null and a null sections property all yield an empty list
    /// rather than an exception.
    /// </summary>
    private static List<ProtokollSectionDto> ParseProtokollJson(string? protokollJson)
    {
        if (string.IsNullOrWhiteSpace(protokollJson))
            return new List<ProtokollSectionDto>();

        try
        {
            return JsonSerializer
                .Deserialize<ProtokollRoot>(protokollJson, ProtokollJsonOptions)
                ?.Sections ?? new List<ProtokollSectionDto>();
        }
        catch (JsonException)
        {
            return new List<ProtokollSectionDto>();
        }
    }

    private sealed class SchemaHeaderValues
    {
        public int? CloseCalculation { get; set; }
        public string? SchemaId { get; set; }
    }

    private sealed class ProtokollRoot
    {
        public List<ProtokollSectionDto> Sections { get; set; } = new();
    }

    /// <summary>
    /// Each non-empty line is split on tabs into level, type and trimmed fields. For example,
    /// "2\tMat\t A \tB" gives Level 2, Type "Mat" and Fields ["A", "B"]. Lines with a single part
    /// or a non-numeric level are dropped.
    /// </summary>
    private static List<ProtokollLineDto> ParseProtokoll(string? protokoll)
    {
        if (string.IsNullOrWhiteSpace(protokoll))
            return new List<ProtokollLineDto>();

        var lines = new List<ProtokollLineDto>();

        foreach (var line in protokoll.Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = line.Split('\t');

            if (parts.Length >= 2 && int.TryParse(parts[0], out var level))
            {
                var type = parts[1].Trim();
                var fields = parts.Length > 2
                    ? parts[2..].Select(f => f.Trim()).ToArray()
                    : Array.Empty<string>();

                lines.Add(new ProtokollLineDto
                {
                    Level = level,
                    Type = type,
                    Fields = fields
                });
            }
        }

        return lines;
    }
}
