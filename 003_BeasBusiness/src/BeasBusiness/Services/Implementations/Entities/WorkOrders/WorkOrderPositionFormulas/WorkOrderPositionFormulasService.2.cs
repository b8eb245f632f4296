/*
 * Recalculates the formula- and variable-driven values of one work order position and either saves
 * the result or reports which variables still need input. RecalculateAsync first checks that the
 * position exists and is open. It then loads the configurator definitions for the whole system and
 * a snapshot of this work order's items, parameters and variable entries into case-insensitive
 * lookup dictionaries. It builds a resolver over them and a variable stack that the resolver and
 * the run share, and walks the position. On a pass with no unresolved variables it cascades into
 * changed items and commits everything with one SaveChangesAsync; otherwise it clears the change
 * tracker so nothing persists.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Configurator.ConfiguratorFormula;
using BeasBusiness.Models.Configurator.ConfiguratorFormulaVariable;
using BeasBusiness.Models.Configurator.ConfiguratorVariable;
using BeasBusiness.Models.Configurator.ConfiguratorVariableOrigin;
using BeasBusiness.Models.Configurator.ConfiguratorVariantParameter;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Others.Configurator;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderPositionFormulas
{
    /// <summary>
    /// Application layer for the "recalculate variable-controlled fields" feature. Loads the
    /// configurator definitions (formulas, variables, variable origins, variant parameters,
    /// formula variables), the runtime data sources (item master, item parameters, the
    /// position's parameter sheet and configuration-variable entries) and hands both to
    /// <see cref="WorkOrderPositionFormulaRun"/>, which executes the variable- and
    /// formula-derived data flow against the work order in the database.
    /// </summary>
    public class WorkOrderPositionFormulasService : IWorkOrderPositionFormulasRepository
    {
        /// <summary>
        /// Status values returned in the result DTO: Applied after a save, InputRequired when the
        /// run stopped on variables that need an answer.
        /// </summary>
        private const string StatusApplied = "Applied";
        private const string StatusInputRequired = "InputRequired";

        /// <summary>
        /// The same context instance is handed to each run, so whatever the run changes through it
        /// is saved or discarded by RecalculateAsync.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public WorkOrderPositionFormulasService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Returns Applied after saving, or InputRequired with nothing saved and the missing
        /// variables listed. Throws RenrizaOperationException with 404 when the position does not exist
        /// and 409 when it is closed.
        /// </summary>
        public async Task<BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula.WorkOrderPositionFormulaResultDto> RecalculateAsync(
            int docEntry, int lineNumber, CancellationToken ct = default)
        {
            // Runs before any loading, so a missing or closed position fails fast with 404 or 409
            // without reading the configurator tables.
            await this.EnsurePositionIsOpenAsync(docEntry, lineNumber, ct);

            // Definitions are loaded unfiltered, whereas the data source is limited to rows of
            // this docEntry.
            CaftDefinitionSet defs = await this.LoadDefinitionsAsync(ct);
            ICaftDataSource data = await this.LoadDataSourceAsync(docEntry, ct);
            // A fresh stack per call, passed to both the resolver and the run, so values the run
            // places on it are what the resolver later sees.
            CaftVariableStack stack = new CaftVariableStack();
            CaftResolver resolver = new CaftResolver(defs, data, stack);

            WorkOrderPositionFormulaRun run = new WorkOrderPositionFormulaRun(this.beasContext, resolver, stack);
            await run.WalkPositionAsync(docEntry, lineNumber, 0, ct);

            // Once the position is stable (no interactive-input prompt is pending)
            // follow the downstream chain of every article/parameter the run actually
            // changed and walk those positions too. Runs only on a completed pass and
            // persists in the same save below.
            if (!run.UnresolvedVariables.Any())
            {
                await run.CascadeChangedItemsAsync(ct);
            }

            // An interactive-input pause is non-persisting: the input prompt has to be
            // re-issued (a human answer cannot be replayed), so the run's tracked changes
            // are discarded and re-derived on the next call.
            bool needsInput = run.UnresolvedVariables.Any();
            if (needsInput)
            {
                // Clear detaches every tracked entity on this context, not only those the run
                // touched, so nothing is written for this call.
                this.beasContext.ChangeTracker.Clear();
            }
            else
            {
                await this.beasContext.SaveChangesAsync(ct);
            }

            // Changes is emptied when input is needed because those changes were discarded;
            // UnresolvedVariables and Skipped are reported in both cases, and UnresolvedVariables
            // is empty whenever Status is Applied.
            return new BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula.WorkOrderPositionFormulaResultDto
            {
                DocEntry = docEntry,
                LineNumber = lineNumber,
                Status = needsInput ? StatusInputRequired : StatusApplied,
                Changes = needsInput ? Array.Empty<BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula.WorkOrderPositionFormulaChangeDto>() : run.Changes,
                UnresolvedVariables = run.UnresolvedVariables,
                Skipped = run.Skipped
            };
        }

        private async Task EnsurePositionIsOpenAsync(int docEntry, int lineNumber, CancellationToken ct)
        {
            // Projecting to bool? lets FirstOrDefaultAsync tell the cases apart: no row gives
            // null, an open row gives false, a closed row gives true.
            bool? closed = await this.beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .Select(x => (bool?)x.Closed)
                .FirstOrDefaultAsync(ct);

            if (closed == null)
            {
                throw new RenrizaOperationException($"Work order position {docEntry}/{lineNumber} does not exist.", 404);
            }

            if (closed.Value)
            {
                throw new RenrizaOperationException("Formulas cannot be recalculated on a closed work order position.", 409);
            }
        }

        private async Task<CaftDefinitionSet> LoadDefinitionsAsync(CancellationToken ct)
        {
            // A formula with no expression gets an empty string, and a missing ColumnLength
            // defaults to 6 decimals.
            List<CaftFormulaDefinition> formulas = await this.beasContext.ConfiguratorFormulas
                .AsNoTracking()
                .Select(f => new CaftFormulaDefinition
                {
                    Name = f.Formula,
                    Expression = f.FormulaDefinition ?? string.Empty,
                    ColumnType = f.ColumnType,
                    Decimals = f.ColumnLength ?? 6
                })
                .ToListAsync(ct);

            // SortId order is the engine's evaluation order.
            var formulaVariables = await this.beasContext.ConfiguratorFormulaVariables
                .AsNoTracking()
                .OrderBy(v => v.Formula)
                .ThenBy(v => v.SortId)
                .ThenBy(v => v.Variable)
                .ToListAsync(ct);

            // The tuple mapping runs in memory after the query and keeps the sorted order, so for
            // each formula its variables appear by SortId with the variable name as tie-breaker;
            // nulls become empty strings and a missing ColumnLength again means 6 decimals.
            List<(string formula, CaftVariableDefinition definition)> formulaVariableLinks = formulaVariables
                .Select(v => (v.Formula, new CaftVariableDefinition
                {
                    Name = v.Variable,
                    Description = v.Description,
                    OriginType = v.OriginType ?? string.Empty,
                    OriginName = v.OriginName ?? string.Empty,
                    Unit = v.Unit ?? string.Empty,
                    ColumnType = v.ColumnType ?? string.Empty,
                    Decimals = v.ColumnLength ?? 6,
                    AlwaysAsk = IsYes(v.AlwaysAsk),
                    Choices = v.Choices ?? string.Empty,
                    Validity = v.Validity ?? string.Empty
                }))
                .ToList();

            // The global variable table, mapped the same way as formula variables but with no
            // owning formula.
            List<ConfiguratorVariableDB> variableRows = await this.beasContext.ConfiguratorVariables
                .AsNoTracking()
                .ToListAsync(ct);

            List<CaftVariableDefinition> variables = variableRows
                .Select(v => new CaftVariableDefinition
                {
                    Name = v.Variable,
                    Description = v.Description,
                    OriginType = v.OriginType ?? string.Empty,
                    OriginName = v.OriginName ?? string.Empty,
                    Unit = v.Unit ?? string.Empty,
                    ColumnType = v.ColumnType ?? string.Empty,
                    Decimals = v.ColumnLength ?? 6,
                    AlwaysAsk = IsYes(v.AlwaysAsk),
                    Choices = v.Choices ?? string.Empty,
                    Validity = v.Validity ?? string.Empty
                })
                .ToList();

            // Origins come with their kind, value and script; null value or script becomes an
            // empty string.
            List<CaftOriginDefinition> originRows = await this.beasContext.ConfiguratorVariableOrigins
                .AsNoTracking()
                .Select(o => new CaftOriginDefinition
                {
                    Name = o.OriginName,
                    Kind = o.OriginKind,
                    Value = o.OriginValue ?? string.Empty,
                    Script = o.OriginScript ?? string.Empty
                })
                .ToListAsync(ct);

            // Projected to an anonymous type in the query and turned into tuples afterwards, in
            // memory.
            var variantParameterRows = await this.beasContext.ConfiguratorVariantParameters
                .AsNoTracking()
                .Select(p => new { p.Variant, p.Parameter, p.Content })
                .ToListAsync(ct);

            List<(int variant, string parameter, string content)> variantParameters = variantParameterRows
                .Select(p => (p.Variant, p.Parameter, p.Content))
                .ToList();

            return new CaftDefinitionSet(formulas, formulaVariableLinks, variables, originRows, variantParameters);
        }

        private async Task<ICaftDataSource> LoadDataSourceAsync(int docEntry, CancellationToken ct)
        {
            // Collects the distinct item codes used by this work order's materials, leaving out
            // null codes.
            List<string> itemCodes = await this.beasContext.WorkOrderMaterials
                .AsNoTracking()
                .Where(m => m.DocEntry == docEntry && m.ItemCode != null)
                .Select(m => m.ItemCode!)
                .Distinct()
                .ToListAsync(ct);

            // Adds the item codes of the work order's positions and removes duplicates again; this
            // Distinct uses the default case-sensitive comparison, so "A1" and "a1 " both stay in
            // the list and both are sent to the item query.
            itemCodes = itemCodes
                .Concat(await this.beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .Where(p => p.DocEntry == docEntry && p.ItemCode != null)
                    .Select(p => p.ItemCode!)
                    .Distinct()
                    .ToListAsync(ct))
                .Distinct()
                .ToList();

            // One item_master row per code; first-write-wins if the table ever carries the
            // same ItemCode twice.
            List<CaftItemSnapshot> itemRows = await this.beasContext.Items
                .AsNoTracking()
                .Where(i => itemCodes.Contains(i.ItemCode))
                .Select(i => new CaftItemSnapshot
                {
                    ItemCode = i.ItemCode,
                    ItemName = i.ItemName,
                    InventoryUoM = i.InventoryUoMCode,
                    ProductionUoM = i.ProductionUoM,
                    RawMaterialCode = i.RawMaterialCode,
                    DrawingNumber = i.DrawingNumber,
                    VersionCode = i.IVersionCode,
                    Length = i.PurchaseLength,
                    Width = i.PurchaseWidth,
                    Height = i.PurchaseHeight
                })
                .ToListAsync(ct);

            // Keys are trimmed and compared ignoring case, so "A1" and "a1 " fall into one group
            // and only the first row of that group is kept; the query has no ordering, so that is
            // whichever row the database returned first.
            Dictionary<string, CaftItemSnapshot> itemsByCode = itemRows
                .GroupBy(i => i.ItemCode.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // Every parameter of every position of this work order, not only those of the
            // requested line.
            List<WorkOrderPositionParameterDB> positionParameters = await this.beasContext.WorkOrderPositionParameters
                .AsNoTracking()
                .Where(p => p.DocEntry == docEntry)
                .ToListAsync(ct);

            // Keyed through CaftDataSource.ParameterKey from docEntry, line and parameter name,
            // ignoring case; on duplicate keys the first row wins, and null contents become an
            // empty string.
            Dictionary<string, string> positionParametersByKey = positionParameters
                .GroupBy(p => CaftDataSource.ParameterKey(p.DocEntry, p.LineNumber, p.Parameter), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Contents ?? string.Empty, StringComparer.OrdinalIgnoreCase);

            // Item parameters for the same set of item codes gathered above for the item master.
            List<ItemParameterDB> itemParameters = await this.beasContext.ItemParameters
                .AsNoTracking()
                .Where(p => itemCodes.Contains(p.ItemCode))
                .ToListAsync(ct);

            // Keyed per item code and parameter name through CaftDataSource.ItemParameterKey,
            // ignoring case, with the first duplicate winning and null contents read as empty.
            Dictionary<string, string> itemParametersByKey = itemParameters
                .GroupBy(p => CaftDataSource.ItemParameterKey(p.ItemCode, p.Parameter), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Contents ?? string.Empty, StringComparer.OrdinalIgnoreCase);

            // Previously stored variable entries of this work order, for all of its positions.
            List<WorkOrderConfigVarEntryDB> varEntries = await this.beasContext.WorkOrderConfigVarEntries
                .AsNoTracking()
                .Where(v => v.DocEntry == docEntry)
                .ToListAsync(ct);

            // Uses the same ParameterKey helper as position parameters, with VariableId as the
            // name part, so an entry and a parameter with the same name on the same line produce
            // the same key, in separate dictionaries.
            Dictionary<string, string> variableEntriesByKey = varEntries
                .GroupBy(v => CaftDataSource.ParameterKey(v.DocEntry, v.LineNumber, v.VariableId), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Entry, StringComparer.OrdinalIgnoreCase);

            // The four dictionaries together form the read-only data source the resolver queries
            // during the run.
            return new CaftDataSource(itemsByCode, positionParametersByKey, itemParametersByKey, variableEntriesByKey);
        }

        /// <summary>
        /// Reads a flag as true only when its trimmed text equals "J" ignoring case, so " j " gives
        /// true and null, empty or any other value give false.
        /// </summary>
        private static bool IsYes(string? flag)
        {
            return string.Equals((flag ?? string.Empty).Trim(), "J", StringComparison.OrdinalIgnoreCase);
        }
    }
}
