/*
 * The whole run happens inside one gate entry and on one database context. It reads the
 * definition, selects positions, saves the run row before any position, and then builds a fresh
 * store, engine, lookups and writer for each position. ToParameters fills blanks with defaults
 * (Valuation "B", SchemaId "own", the optional codes null), trims values that are set and cuts
 * both valuation dates to the day. Skipped shapes the report entry for a position that could not
 * be calculated.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.PostCalculation;
using BeasBusiness.Models.PostCalculation.PostCalculationBatch;
using BeasBusiness.Models.PostCalculation.PostCalculationRun;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.PostCalculation.Engine;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.PostCalculations.PostCalculationBatches;

/// <summary>
/// Runs a post-calculation definition (BEAS_POSTCALC) over every work order position its filter
/// selects: one run row (BEAS_POSTCALC_LINE) per call, then the Galsalor engine and writer for each
/// position, the results saved under the definition and the new run number. A position the engine
/// cannot valuate is reported as skipped with the reason, the others are still calculated.
/// </summary>
public class PostCalculationBatchesService : IPostCalculationBatchesRepository
{
    /// <summary>
    /// Shared by the run insert and by every position's store, lookups and writer within one call.
    /// </summary>
    private readonly BeasDbContext beasContext;
    private readonly ISystemSettingsRepository settings;

    public PostCalculationBatchesService(BeasDbContext beasContext, ISystemSettingsRepository settings)
    {
        this.beasContext = beasContext;
        this.settings = settings;
    }

    public async Task<PostCalculationBatchDto> CalculateAsync(int calcHeaderId, string user, CancellationToken ct = default)
    {
        // Keyed by tenant and definition and left only when the method returns, so it spans the
        // run-number read and insert as well as the whole position loop.
        using var gate = PostCalculationRunGate.EnterForRun(beasContext.GetTenantKeyForModelCache(), calcHeaderId);
        PostCalculationDB definition = await beasContext.PostCalculations.AsNoTracking().FirstOrDefaultAsync(x => x.Id == calcHeaderId, ct)
            ?? throw new EntityNotFoundException("POST_CALCULATION", calcHeaderId);

        // One instant serves the position selection, the run's CalcDate and timestamps, and the
        // returned CalcDate.
        DateTime now = DateTime.Now;
        var (sql, args) = GalsalorBatchSelection.Build(definition, now);
        // The first two columns of each selected row are read as DocEntry and LineNumber, in the
        // order the SQL returns them.
        List<(int DocEntry, int LineNumber)> positions = (await new PkSql(beasContext).AllAsync(sql, ct, args))
            .Select(r => (Convert.ToInt32(r[0]), Convert.ToInt32(r[1])))
            .ToList();

        // Next run number per definition: existing runs 1, 2 and 5 give 6, and no runs give 1.
        int calcNr = (await beasContext.PostCalculationRuns.Where(x => x.CalcHeaderId == calcHeaderId).MaxAsync(x => (int?)x.CalcNrId, ct) ?? 0) + 1;
        beasContext.PostCalculationRuns.Add(new PostCalculationRunDB
        {
            CalcHeaderId = calcHeaderId,
            CalcNrId = calcNr,
            CalcDate = now,
            Info = definition.Info,
            CreatedTimestamp = now,
            CreatedUser = user,
            ModifiedTimestamp = now,
            ModifiedUser = user
        });
        // Saved before the loop, so the run row exists even when no position is selected or every
        // one is skipped.
        await beasContext.SaveChangesAsync(ct);

        int calculated = 0;
        var skipped = new List<PostCalculationSkippedPositionDto>();
        // Only GalsalorUnsupportedException and EntityNotFoundException are caught per position.
        // Any other exception leaves the method with the run row already saved and no batch result
        // returned.
        foreach (var (docEntry, lineNumber) in positions)
        {
            GalsalorParameters parameters = ToParameters(definition, docEntry, lineNumber, calcNr, user);
            try
            {
                // A new store for each position; a work order that cannot be loaded is reported as
                // skipped, like any other missing entity.
                GalsalorData data = await new GalsalorStore(beasContext, settings).LoadAsync(
                        docEntry, parameters.CostRate, parameters.PeriodStart, parameters.PeriodEnd, ct)
                    ?? throw new EntityNotFoundException("WORK_ORDER", docEntry);
                GalsalorEngine engine = new(data, parameters, new GalsalorLookups(beasContext, settings, data.ContinuousInventory, data.DirectRate));
                GalsalorResult result = await engine.RunAsync(ct);
                await new GalsalorWriter(beasContext).SaveAsync(result, engine, parameters, user, ct);
                // Counts only positions whose result was written without throwing.
                calculated++;
            }
            catch (GalsalorUnsupportedException unsupported)
            {
                skipped.Add(Skipped(docEntry, lineNumber, unsupported.Message, unsupported.Code, unsupported.Parameters));
            }
            catch (EntityNotFoundException notFound)
            {
                // A not-found position has no reason code, and Skipped gives it an empty parameter
                // map.
                skipped.Add(Skipped(docEntry, lineNumber, notFound.Message, null, null));
            }
        }

        // CalcDate is the same instant stored on the run row; the skipped entries keep the
        // selection order.
        return new PostCalculationBatchDto
        {
            CalcHeaderId = calcHeaderId,
            CalcNrId = calcNr,
            CalcDate = now,
            Calculated = calculated,
            Skipped = skipped
        };
    }

    /// <summary>The engine's parameters for one selected position, taken from the definition.</summary>
    internal static GalsalorParameters ToParameters(PostCalculationDB definition, int docEntry, int lineNumber, int calcNr, string user) => new()
    {
        DocEntry = docEntry,
        LineNumber = lineNumber,
        Valuation = string.IsNullOrWhiteSpace(definition.Valuation) ? "B" : definition.Valuation.Trim(),
        SchemaId = string.IsNullOrWhiteSpace(definition.SchemaId) ? "own" : definition.SchemaId.Trim(),
        From = definition.ValuationFrom?.Date,
        To = definition.ValuationTo?.Date,
        OneLevelCalculation = string.IsNullOrWhiteSpace(definition.OneLevelCalc) ? null : definition.OneLevelCalc.Trim(),
        CostRate = string.IsNullOrWhiteSpace(definition.CostRate) ? null : definition.CostRate.Trim(),
        MaterialAtPlannedCost = string.IsNullOrWhiteSpace(definition.MaterialPlan) ? null : definition.MaterialPlan.Trim(),
        CalculationType = definition.CalculationType?.Trim(),
        Save = true,
        Info = definition.Info,
        CalcHeaderId = definition.Id,
        CalcNrId = calcNr
    };

    /// <summary>
    /// ReasonParameters is never null: a missing map becomes an empty dictionary.
    /// </summary>
    private static PostCalculationSkippedPositionDto Skipped(int docEntry, int lineNumber, string reason, string? code,
        IReadOnlyDictionary<string, object>? parameters) => new()
    {
        DocEntry = docEntry,
        LineNumber = lineNumber,
        Reason = reason,
        ReasonCode = code,
        ReasonParameters = parameters ?? new Dictionary<string, object>()
    };
}
