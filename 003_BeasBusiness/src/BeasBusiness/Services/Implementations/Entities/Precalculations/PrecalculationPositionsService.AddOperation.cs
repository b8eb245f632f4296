using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
{
    /// <summary>
    ///     Adds one fresh operation at a specific line of the
    ///     placement table. The insertion line comes from
    ///     <see cref="PrecalculationStructurePlacement.FindOperationRow" />. The new operation's
    ///     position is derived through
    ///     <see cref="PrecalculationStructurePlacement.OperationPositionNumber" />
    ///     based on the entry before it.
    /// </summary>
    public async Task<PrecalculationStructureChangeDto> AddOperationAtLineAsync(
        int precalculationId,
        int lineId,
        string currentUser,
        CancellationToken ct = default)
    {
        // Load the current table directly (ordered identically to the flat GET list)
        // and map it through the row model the placement rules read.
        List<PrecalculationStructureDB> db = await beasContext.PrecalculationStructures
            .AsNoTracking()
            .Where(x => x.PrecalculationId == precalculationId)
            .OrderBy(x => x.BuchnrId)
            .ToListAsync(ct);

        List<PrecalculationStructurePlacement.Row> rows = db.Select(ToPlacementRow).ToList();

        // The clicked line is a 1-based index of the list as sent to the frontend;
        // internally table position = BuchnrId = index + 1.
        int lineIndex = db.FindIndex(x => x.BuchnrId == lineId) + 1;

        // validation: the insert position and level are computed first, so an
        // invalid line is rejected before anything is written.
        (int insertLine, short level)? position = PrecalculationStructurePlacement.FindOperationRow(rows, lineIndex);
        if (position is null)
        {
            throw new ValidationException("An operation cannot be inserted at this line.");
        }

        // Clamped so the row never lands before line 2 and at most one past the end. In a 5-row
        // table, an insertLine of 0 becomes 2 and 9 becomes 6. On an empty table the upper bound
        // of 1 wins, giving line 1.
        int insertLine1Based = Math.Min(Math.Max(position.Value.insertLine, 2), db.Count + 1);

        // layout constants: this service reads them at call time so a runtime
        // settings change is honored without a restart.
        IReadOnlyDictionary<string, string> setup = await settingsService.GetMapAsync(
            ["agtypdefault", "st_apl_schritt"], null);

        string operationType = setup.String("agtypdefault") ?? string.Empty;
        // An empty default type skips the lookup, so the fallback bitmap is used.
        string? bitmapName = operationType.Length == 0
            ? null
            : await beasContext.OperationTypes
                .AsNoTracking()
                .Where(x => x.Code == operationType)
                .Select(x => x.BitmapId)
                .FirstOrDefaultAsync(ct);

        // Takes the colour of the first cost-center overhead in BuchNrId order. It stays null when
        // none exists.
        int? color = await beasContext.OverheadCosts
            .AsNoTracking()
            .Where(x => x.Type == (int)PrecalculationLinetype.CostCenter)
            .OrderBy(x => x.BuchNrId)
            .Select(x => x.Color)
            .FirstOrDefaultAsync(ct);

        // One timestamp is read so that created and modified times match exactly.
        DateTime now = DateTime.Now;
        var operation = new PrecalculationStructureDB
        {
            PrecalculationId = precalculationId,
            BuchnrId = insertLine1Based, // table ids are 1..N in row order
            LineType = (int)PrecalculationLinetype.Operation,
            Level = position.Value.level, // indentation stays part of this rule
            Description = string.Empty,
            OperationCode = string.Empty,
            ResourceCode = string.Empty,
            OperationType = operationType,
            BitmapName = string.IsNullOrWhiteSpace(bitmapName) ? "bmp\\operation.png" : bitmapName,
            TreeOpen = 0,
            TreeChild = 0,
            TreeSiblings = 0,
            Color = color,
            CreatedAt = now,
            CreatedUser = currentUser,
            ModifiedAt = now,
            ModifiedUser = currentUser
        };

        // step length (ordering parameter). Only a strictly positive value is
        // used directly; zero or a non-numeric entry falls back to 10.
        int step = setup.Int("st_apl_schritt", 10);
        // Catches negative or zero settings, which would break the position spacing.
        step = step > 0 ? step : 10;

        // placement relationship: the new row enters the in-memory model at its
        // 1-based insertion line (index insertLine1Based - 1) before its
        // position is derived.
        rows.Insert(insertLine1Based - 1, ToPlacementRow(operation));
        operation.PositionOverride =
            PrecalculationStructurePlacement.OperationPositionNumber(rows, insertLine1Based, step);
        operation.PositionText = operation.PositionOverride.ToString();

        // The line shift, the insert and the calculation run inside one
        // transaction when none is open yet: on a failed call the writes above
        // are rolled back and the table keeps the state from before the
        // operation was added.
        await using var tx = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction is null
            ? await beasContext.Database.BeginTransactionAsync(ct)
            : null;

        // The following rows must move down before the Add. Otherwise the new row's BuchnrId would
        // equal the id of the row already at that line.
        await ShiftLinesDownAsync(precalculationId, insertLine1Based, ct);
        beasContext.PrecalculationStructures.Add(operation);
        await beasContext.SaveChangesAsync(ct);

        BusinessRuleException? scriptWarning = null;
        bool scriptRan = false;
        if (await calculator.IsAutomaticAsync(precalculationId, ct))
        {
            // A returned warning means a script failed. In that case the calculation pass does not
            // count as run, and positions are numbered below instead.
            scriptWarning = await RecalculateUnlessAScriptFailsAsync(precalculationId, ct);
            scriptRan = scriptWarning is null;
        }

        // Without a completed calculation pass the running numbers of the
        // affected rows are written here before committing.
        if (!scriptRan)
        {
            // Keys are BuchnrIds after the shift, matching the in-memory rows that already contain
            // the new operation. Only the rows named here get a new Position.
            Dictionary<int, int> numbers = PrecalculationStructurePlacement.OperationRunningNumbers(
                rows, insertLine1Based, step);
            var updatedRows = await beasContext.PrecalculationStructures
                .Where(x => x.PrecalculationId == precalculationId && numbers.Keys.Contains(x.BuchnrId))
                .ToListAsync(ct);
            foreach (PrecalculationStructureDB row in updatedRows)
            {
                row.Position = numbers[row.BuchnrId];
            }

            await beasContext.SaveChangesAsync(ct);
        }

        // tx is null when an outer transaction is already open or the provider is not relational.
        // Committing is then left to whoever owns that scope.
        if (tx is not null)
        {
            await tx.CommitAsync(ct);
        }

        return StructureChange(insertLine1Based, scriptWarning);
    }
}
