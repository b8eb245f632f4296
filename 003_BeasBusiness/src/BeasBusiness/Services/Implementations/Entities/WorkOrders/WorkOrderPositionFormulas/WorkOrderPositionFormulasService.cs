/*
 * Runs the configurator formulas for one work-order position. It loads the definitions and a data
 * source, then walks the position with a resolver. It either saves the changes or discards them
 * when variables still need answers. Reading variables uses the same walk but always throws away
 * tracked changes.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula;
using BeasBusiness.Others.Configurator;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderPositionFormulas;

public class WorkOrderPositionFormulasService : IWorkOrderPositionFormulasRepository
{
    /// <summary>
    /// These two strings are the only Status values the result can carry.
    /// </summary>
    private const string StatusApplied = "Applied";
    private const string StatusInputRequired = "InputRequired";

    private readonly BeasDbContext beasContext;

    public WorkOrderPositionFormulasService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<WorkOrderPositionFormulaResultDto> RecalculateAsync(int docEntry, int lineNumber, CancellationToken ct = default)
    {
        // A closed or missing position throws before any formula data is loaded.
        await EnsurePositionIsOpenAsync(docEntry, lineNumber, ct);
        CaftDefinitionSet definitions = await CaftDataLoader.LoadDefinitionsAsync(beasContext, ct);
        ICaftDataSource dataSource = await CaftDataLoader.LoadDataSourceAsync(beasContext, docEntry, Array.Empty<string>(), ct);
        CaftVariableStack stack = new CaftVariableStack();
        WorkOrderPositionFormulaRun? run = null;
        // The callback captures run before it is assigned. It is only safe because the resolver is
        // first used inside WalkPositionAsync, after run is set.
        CaftResolver resolver = new CaftResolver(definitions, dataSource, stack,
            onAnswerLookup: lookup => run!.RecordAnswerLookup(lookup));

        run = new WorkOrderPositionFormulaRun(beasContext, resolver, stack);
        await run.WalkPositionAsync(docEntry, lineNumber, level: 0, ct: ct);
        // Cascading happens after the walk, so changed items are updated from the walked position.
        await run.CascadeChangedItemsAsync(ct);

        bool inputRequired = run.UnresolvedVariables.Count > 0;
        // When any variable is unresolved, every tracked edit is discarded and nothing is written.
        // Otherwise all edits are saved in one SaveChanges call.
        if (inputRequired)
        {
            beasContext.ChangeTracker.Clear();
        }
        else
        {
            await beasContext.SaveChangesAsync(ct);
        }

        return new WorkOrderPositionFormulaResultDto
        {
            DocEntry = docEntry,
            LineNumber = lineNumber,
            Status = inputRequired ? StatusInputRequired : StatusApplied,
            Changes = inputRequired ? Array.Empty<WorkOrderPositionFormulaChangeDto>() : run.Changes,
            UnresolvedVariables = run.UnresolvedVariables,
            Skipped = run.Skipped,
        };
    }

    public async Task<List<WorkOrderPositionFormulaVariableDto>> GetVariablesAsync(int docEntry, int lineNumber, CancellationToken ct = default)
    {
        // The result is ignored, so this only confirms the position exists. Closed positions can
        // still be read.
        await IsPositionClosedAsync(docEntry, lineNumber, ct);
        CaftDefinitionSet definitions = await CaftDataLoader.LoadDefinitionsAsync(beasContext, ct);
        ICaftDataSource dataSource = await CaftDataLoader.LoadDataSourceAsync(beasContext, docEntry, Array.Empty<string>(), ct);
        CaftVariableStack stack = new CaftVariableStack();

        WorkOrderPositionFormulaRun? run = null;
        CaftResolver resolver = new CaftResolver(definitions, dataSource, stack,
            onAnswerLookup: lookup => run!.RecordAnswerLookup(lookup));

        run = new WorkOrderPositionFormulaRun(beasContext, resolver, stack);

        try
        {
            await run.WalkPositionAsync(docEntry, lineNumber, level: 0, ct: ct);
        }
        finally
        {
            // Clearing in finally means edits made during the walk are never persisted, even when
            // the walk throws.
            beasContext.ChangeTracker.Clear();
        }

        return run.AnswerLookups;
    }

    private async Task EnsurePositionIsOpenAsync(int docEntry, int lineNumber, CancellationToken ct)
    {
        bool closed = await IsPositionClosedAsync(docEntry, lineNumber, ct);
        if (closed)
            throw new BusinessRuleException("WO_POSITION_FORMULAS_POSITION_CLOSED",
                "SYSTEM.MESSAGES.ERRORS.WO_POSITION_FORMULAS_POSITION_CLOSED",
                "Formulas cannot be recalculated on a closed work order position.");
    }

    private async Task<bool> IsPositionClosedAsync(int docEntry, int lineNumber, CancellationToken ct)
    {
        // The cast to bool? lets a missing row come back as null instead of false.
        bool? closed = await beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .Select(x => (bool?)x.Closed)
            .FirstOrDefaultAsync(ct);

        if (closed == null)
            throw new EntityNotFoundException("WORK_ORDER_POSITION", docEntry, lineNumber);

        return closed.Value;
    }
}
