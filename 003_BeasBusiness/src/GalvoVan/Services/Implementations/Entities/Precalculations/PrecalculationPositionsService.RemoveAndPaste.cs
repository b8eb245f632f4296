/*
 * Changes the row structure of a precalculation in two ways: it removes a line together with the
 * deeper lines below it, or it copies or moves a line to a spot worked out from a target line.
 * Both operations load every row through LoadRowsAsync, find rows by their buchnr_id and address
 * them with 1-based row numbers. They validate the request, edit the list in memory and then hand
 * the whole list to SaveStructureAsync. Nesting is kept in s_level, and the child flag on the row
 * above an edited spot is kept up to date. ParseSchemaDetail is separate: it turns a schema text
 * into result rows.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

/// <remarks>
/// Structure editing: loads the structure, edits the rows in memory and writes the result
/// back, recalculating the precalculation in the same transaction. Deleting/pasting that
/// cannot place the row is refused.
/// </remarks>
public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
{
    /// <summary>
    /// The lines of a calculation schema: one <c>\r\n</c>-terminated entry per row with
    /// <c>\t</c>-separated <c>key=value</c> pairs.
    /// </summary>
    internal static List<PrecalculationSchemaResultRowDto> ParseSchemaDetail(string detail)
    {
        List<PrecalculationSchemaResultRowDto> rows = [];
        foreach (string rawLine in detail.Split("\r\n"))
        {
            // Lines that are empty or hold only whitespace produce no row, so a trailing "\r\n"
            // adds nothing.
            if (rawLine.Trim() == "")
            {
                continue;
            }

            // Keys are matched ignoring case, and a key that appears twice in one line keeps its
            // last value.
            Dictionary<string, string> pairs = new(StringComparer.OrdinalIgnoreCase);
            foreach (string token in rawLine.Split('\t'))
            {
                int separator = token.IndexOf('=');
                // Requiring separator > 0 drops tokens without '=' and tokens with an empty key.
                // For example, "bez=Steel\tgw=12.5\tx" yields only bez and gw.
                if (separator > 0)
                {
                    pairs[token[..separator].Trim()] = token[(separator + 1)..].Trim();
                }
            }

            // Most fields are looked up under two alternative key names. The surcharge fields are
            // filled only on a line whose art equals SurchargeLine and stay null on every other
            // line.
            rows.Add(new PrecalculationSchemaResultRowDto
            {
                Description = pairs.GetValueOrDefault("bez"),
                LineId = (int?)Num(pairs, "b", "buchnr_id"),
                LineType = (int?)Num(pairs, "art"),
                Color = (int?)Num(pairs, "f", "farbe"),
                MarginalPercent = Num(pairs, "gpz", "grenzkosten_pz"),
                FullPercent = Num(pairs, "vpz", "vollkosten_pz"),
                MarginalValue = Num(pairs, "gw", "grenzkosten_wert"),
                FullValue = Num(pairs, "vw", "vollkosten_wert"),
                MarginalPerUnit = Num(pairs, "gs", "grenzkosten_stueck"),
                FullPerUnit = Num(pairs, "vs", "vollkosten_stueck"),
                SurchargeMarginal = Num(pairs, "art") == SurchargeLine ? Num(pairs, "zgk", "zuschlag_gk") : null,
                SurchargeFull = Num(pairs, "art") == SurchargeLine ? Num(pairs, "zvk", "zuschlag_vk") : null,
                MaterialMarginal = Num(pairs, "mgk"),
                MaterialFull = Num(pairs, "mvk"),
                ProductionMarginal = Num(pairs, "fgk"),
                ProductionFull = Num(pairs, "fvk"),
                ManufacturingMarginal = Num(pairs, "hgk"),
                ManufacturingFull = Num(pairs, "hvk"),
            });
        }

        return rows;
    }

    public async Task RemoveAsync(int precalculationId, int lineId, CancellationToken ct = default)
    {
        (PkStore store, PkLoaded loaded, List<PkRow> rows) = await LoadRowsAsync(precalculationId, ct);
        // FindIndex returns -1 on a miss, so after the +1 a value of 0 means not found. Row
        // numbers here are 1-based, so the list index is current - 1.
        int current = rows.FindIndex(r => r.Dec("buchnr_id") == lineId) + 1;
        if (current == 0)
        {
            throw new KeyNotFoundException($"Line {lineId} of precalculation {precalculationId} not found.");
        }

        short type = (short)rows[current - 1].Dec("art").GetValueOrDefault();
        // The first row, a structure with a single row, and a root line can never be removed here.
        if (current == 1 || rows.Count <= 1 || type == RootLine)
        {
            throw new ValidationException("The whole precalculation is deleted from the precalculation itself.");
        }

        if (IsSchemaLine(rows[current - 1]) && SchemaLocked(loaded))
        {
            throw SchemaLockedError();
        }

        // a line still referenced by an active master operation cannot be deleted
        PkRow row = rows[current - 1];
        decimal? posO = row.Dec("pos_o");
        string item = row.Str("st_itemcode");
        decimal? level = row.Dec("s_level");
        // A referencing row has st_abm1 equal to this line's pos_o, the same item code ignoring
        // trailing blanks, the same s_level, and aktiv set to 1.
        if (rows.Any(r => Pb.Eq(r.Dec("st_abm1"), posO)
                          && Pb.Eq(r.Str("st_itemcode")?.TrimEnd(), item?.TrimEnd())
                          && Pb.Eq(r.Dec("s_level"), level)
                          && Pb.Eq(r.Dec("aktiv"), 1)))
        {
            throw new ValidationException("There are master operations associated. To delete this operation, first remove the relationships with this master operation.");
        }

        // Example: with levels [1,2,3,3,2], removing row 2 also removes rows 3 and 4 and leaves
        // [1,2].
        rows.RemoveAt(current - 1);
        // Each removal shifts the next row into index current - 1, so the loop keeps testing the
        // same slot and stops at the first row not deeper than the deleted line. A null s_level
        // compares false and ends the loop, as does the end of the rows.
        while (current <= rows.Count && rows[current - 1].Dec("s_level") > level)
        {
            rows.RemoveAt(current - 1);
        }

        // the preceding line loses its child flag
        if (current > 1 && current < rows.Count
            && rows[current - 2].Dec("s_level") < rows[current - 1].Dec("s_level")
            && rows[current].Dec("s_level") < rows[current - 1].Dec("s_level"))
        {
            // This applies only when the row now in the deleted slot has rows both before and
            // after it and lies deeper than both of them. The flag cleared is the one on the row
            // before it.
            rows[current - 2].Set("child", 0);
        }

        // Nothing is written if any check above throws.
        await SaveStructureAsync(precalculationId, store, rows, loaded.Columns, ct);
    }

    public async Task<int> PasteAsync(int precalculationId, int sourceLineId, int targetLineId, bool move, CancellationToken ct = default)
    {
        // The value 1 serves both as the level given to a pasted surcharge line and as the child
        // flag value.
        const int new_line = 1;

        (PkStore store, PkLoaded loaded, List<PkRow> rows) = await LoadRowsAsync(precalculationId, ct);
        int cursor = rows.FindIndex(r => r.Dec("buchnr_id") == sourceLineId) + 1;
        int target = rows.FindIndex(r => r.Dec("buchnr_id") == targetLineId) + 1;
        if (cursor == 0 || target == 0)
        {
            throw new KeyNotFoundException($"Line {(cursor == 0 ? sourceLineId : targetLineId)} of precalculation {precalculationId} not found.");
        }

        short type = (short)rows[cursor - 1].Dec("art").GetValueOrDefault();
        // Either end being a schema line is enough to refuse the paste while the schema is locked.
        if (SchemaLocked(loaded) && (IsSchemaLine(rows[cursor - 1]) || IsSchemaLine(rows[target - 1])))
        {
            throw SchemaLockedError();
        }

        if (type == PrecalculationStructurePlacement.End)
        {
            throw new ValidationException("The end point cannot be copied or moved.");
        }

        if (type == RootLine)
        {
            throw new ValidationException("The whole precalculation cannot be copied or moved here.");
        }

        // the placement finds the row and level for the cut/copied line
        List<PrecalculationStructurePlacement.Row> positions = rows.Select(ToPlacementRow).ToList();
        (int row, short level)? target_position = PrecalculationStructurePlacement.FindPosition(positions, target, type);
        // The placement may find no spot, or it may return a row outside 1..rows.Count. The next
        // check catches the second case.
        if (target_position is null)
        {
            throw new ValidationException("The marked line cannot be inserted here.");
        }

        int row = target_position.Value.row;
        if (row < 1 || row > rows.Count)
        {
            throw new ValidationException("The marked line cannot be inserted here.");
        }

        short level = target_position.Value.level;
        // Example: a source at level 3 placed at level 1 gives a delta of -2. A null source level
        // counts as 0.
        decimal delta = level - (rows[cursor - 1].Dec("s_level") ?? 0);

        int end = cursor;
        decimal? level_start = rows[cursor - 1].Dec("s_level");
        // Only material and operation lines take sub-lines along. Trace: with cursor 3 and levels
        // [2,3,3,2] in rows 3-6, end moves to 4, 5 and 6, stops at the level-2 row, and steps back
        // to 5, giving the block rows 3-5.
        if (type is MaterialLine or OperationLine && end < rows.Count && rows[end].Dec("s_level") > level_start)
        {
            // the line takes its sub-lines along
            end++;
            while (end <= rows.Count && rows[end - 1].Dec("s_level") > level_start)
            {
                end++;
            }

            end--;
        }

        if (end > rows.Count)
        {
            end = rows.Count;
        }

        // A target inside the block's sub-lines is refused. A target equal to cursor itself passes
        // this check.
        if (row > cursor && row <= end)
        {
            throw new ValidationException("A line cannot be copied or moved into itself.");
        }

        int count = end - cursor + 1;
        List<PkRow> block = rows.GetRange(cursor - 1, count);
        string? movedOperation = null;
        if (move)
        {
            // After the block is taken out, rows below it move up by count. Example: cursor 3,
            // count 3 and row 8 become row 5, so the block lands in rows 5-7, still before the
            // original row 8.
            rows.RemoveRange(cursor - 1, count);
            if (cursor < row)
            {
                row -= count;
            }

            rows.InsertRange(row - 1, block);
            if (type == OperationLine)
            {
                // pos_o is read before renumbering, so this keeps the operation's old position for
                // RelinkOperation.
                movedOperation = Pb.ToLong(rows[row - 1].Dec("pos_o"))?.ToString(CultureInfo.InvariantCulture);
            }
        }
        else
        {
            // an independent copy
            block = block.Select(r => new PkRow(r.Values.ToDictionary(v => v.Key, v => v.Value, StringComparer.OrdinalIgnoreCase))).ToList();
            // Each copied row gets its own key/value dictionary, so later Set calls on the copies
            // do not reach the source rows. Nothing is removed in this case, so row needs no
            // shift.
            rows.InsertRange(row - 1, block);
        }

        // the block takes the marked level
        if (delta != 0)
        {
            // Example: a delta of -2 turns block levels [3,4,4] into [1,2,2]. A surcharge line is
            // set to level 1 instead.
            for (int index = row; index < row + count; index++)
            {
                rows[index - 1].Set("s_level", type == SurchargeLine ? new_line : rows[index - 1].Dec("s_level") + delta);
            }
        }

        // the preceding line gets a child
        if (row > 1)
        {
            // This marks the row above the first pasted line as having a child.
            rows[row - 2].Set("child", new_line);
        }

        // The numbering steps come from st_stl_schritt for material lines and st_apl_schritt for
        // operation lines. A step that is not positive falls back to 10.
        IReadOnlyDictionary<string, string> settings = await settingsService.GetMapAsync(["st_stl_schritt", "st_apl_schritt"]);
        const int range = 10;

        List<PrecalculationStructurePlacement.Row> placed = rows.Select(ToPlacementRow).ToList();
        // Placement rows are rebuilt after the insert so the numbering sees the new order. Only
        // the first pasted row is renumbered, and any other line type keeps its position.
        int? new_position = type switch
        {
            MaterialLine => PrecalculationStructurePlacement.MaterialPositionNumber(placed, row, settings.Int("st_stl_schritt", range) > 0 ? settings.Int("st_stl_schritt", range) : range),
            OperationLine => PrecalculationStructurePlacement.OperationPositionNumber(placed, row, settings.Int("st_apl_schritt", range) > 0 ? settings.Int("st_apl_schritt", range) : range),
            _ => null,
        };

        if (new_position is not null)
        {
            rows[row - 1].Set("pos_o", new_position.Value);
            rows[row - 1].Set("pos_text", new_position.Value.ToString(CultureInfo.InvariantCulture));
        }

        // the operations linked to a moved operation follow it
        if (movedOperation is not null)
        {
            // Only a moved operation relinks its materials. A copied operation leaves them
            // pointing at the original.
            RelinkOperation(rows, row, movedOperation);
        }

        await SaveStructureAsync(precalculationId, store, rows, loaded.Columns, ct);
        // The return value is the 1-based row where the first pasted line now sits.
        return row;
    }

    /// <summary>
    /// Points the material lines above an operation that moved to <paramref name="row"/>
    /// to the new place: those on its level whose <c>ag_ag_id</c> carries the old position
    /// are re-linked to the moved row.
    /// </summary>
    private static void RelinkOperation(List<PkRow> rows, int row, string oldPosition)
    {
        PkRow moved = rows[row - 1];
        decimal? level = moved.Dec("s_level");
        // A null pos_o becomes an empty string.
        string newPosition = Pb.ToLong(moved.Dec("pos_o"))?.ToString(CultureInfo.InvariantCulture) ?? "";
        // The scan runs upward from the row above the moved operation. Rows deeper than it, or on
        // its level with another art, are passed over. The first shallower row ends the scan.
        for (int index = row - 1; index >= 1; index--)
        {
            PkRow candidate = rows[index - 1];
            if (Pb.Eq(candidate.Dec("s_level"), level) && Pb.Eq(candidate.Dec("art"), MaterialLine))
            {
                if (oldPosition == (candidate.Str("ag_ag_id") ?? ""))
                {
                    // qs_id receives the display text and ag_ag_id receives the whole-number
                    // position.
                    candidate.Set("qs_id", moved.Str("pos_text"));
                    candidate.Set("ag_ag_id", newPosition);
                }
            }
            else if (candidate.Dec("s_level") < level)
            {
                break;
            }
        }
    }

    /// <summary>
    /// The schema lines: base (2) and the lines from 200 up to 299.
    /// </summary>
    private static bool IsSchemaLine(PkRow row)
    {
        decimal? type = row.Dec("art");
        // A null art matches neither pattern, so the row does not count as a schema line.
        return type is SurchargeLine or >= 200 and < 300;
    }

    /// <summary>
    /// The schema of the precalculation locks its own schema lines when the flag
    /// <c>lockchange</c> of its schema header is set.
    /// </summary>
    private static bool SchemaLocked(PkLoaded loaded)
        => Pb.Eq(PkSql.Dec(loaded.Environment.SchemaHeader.GetValueOrDefault("lockchange")), 1);

    /// <summary>
    /// The error carries a code, a message key and a readable text, in that order.
    /// </summary>
    private static BusinessRuleException SchemaLockedError() => new(
        "PRECALC_SCHEMA_LOCKED",
        "SYSTEM.MESSAGES.ERRORS.PRECALC_SCHEMA_LOCKED",
        "The calculation schema of this precalculation locks its schema lines: they cannot be inserted, removed, cut, duplicated or moved.");

    private async Task<(PkStore Store, PkLoaded Loaded, List<PkRow> Rows)> LoadRowsAsync(int precalculationId, CancellationToken ct)
    {
        // A new store is built for each call and returned with the rows, so the save goes through
        // the same instance that loaded them.
        PkStore store = new(beasContext, settingsService, unitsOfMeasure);
        PkLoaded loaded = await store.LoadAsync(precalculationId, ct)
                          ?? throw new KeyNotFoundException($"Precalculation {precalculationId} has no structure.");
        // ToList gives the caller its own list to reorder, but the row objects are the ones in the
        // buffer.
        return (store, loaded, loaded.Buffer.Rows.ToList());
    }

    private async Task SaveStructureAsync(int precalculationId, PkStore store, List<PkRow> rows, IReadOnlyDictionary<string, PkColumn> columns, CancellationToken ct)
    {
        // the structure is written and recalculated in one transaction
        await using IDbContextTransaction? transaction = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction is null
            ? await beasContext.Database.BeginTransactionAsync(ct)
            : null;
        // A transaction is opened only on a relational provider with none already open. Otherwise
        // these calls join the caller's transaction or run without one. The replace step runs
        // before the recalculation.
        await store.ReplaceAsync(precalculationId, rows, columns, ct);
        await calculator.RecalculateAsync(precalculationId, ct);
        if (transaction is not null)
        {
            // Only a transaction opened here is committed. If the replace or the recalculation
            // throws, the await using disposes the uncommitted transaction, which rolls it back.
            await transaction.CommitAsync(ct);
        }
    }
}
