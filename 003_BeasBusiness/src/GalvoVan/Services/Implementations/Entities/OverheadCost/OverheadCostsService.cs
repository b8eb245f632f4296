/*
 * Creates, updates, deletes, copies, reorders and reads overhead-cost rows, which share a table
 * with other row types and are picked out by the IsOverheadCost predicate. Each write builds a
 * domain object with the mapper, runs its rules and validation, and checks schema, reference and
 * designation uniqueness against the context. ApplyDomain then copies the result onto the tracked
 * entity before SaveChangesAsync. New keys are drawn through OverheadCostKeys.NextAsync inside the
 * callback passed to OverheadCostKeys.WriteAsync. A new row goes either to the end of its schema's
 * list (highest sort order plus one) or behind an anchor, after which the whole list is renumbered
 * from 1000. The instance methods share the one injected BeasDbContext, so sort orders changed by
 * PlaceAfterAsync and Renumber on tracked rows are written by the caller's SaveChangesAsync.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.CalculationSchema;
using BeasBusiness.Mappings.Entities.OverheadCost;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.CalculationScript;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Models.TimeType;
using BeasBusiness.Models.TimeTypeGroup;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.OverheadCost;

/// <summary>
/// Manages the overhead-cost positions of a calculation schema: create, update, delete, copy,
/// reorder and the option lists of the "Overhead costs" tile. The positions form an ordered list
/// per schema, kept in SORT_ORDER; new rows are placed behind the marked one or at the end.
/// </summary>
public partial class OverheadCostsService : IOverheadCostsRepository
{
    /// <summary>
    /// Untracked projection that every write reads its result back through, so the returned DTO
    /// reflects what was saved.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.OverheadCost.OverheadCostDto> Get() => beasContext.OverheadCosts.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.OverheadCost.OverheadCostMapper.FromDbToDto);
    /// <summary>
    /// Predicate selecting overhead-cost rows (TYP 2 and 200-299) out of the shared beas_pktyp table.
    /// Usable in database queries as well as in memory.
    /// </summary>
    internal static readonly Expression<Func<OverheadCostDB, bool>> IsOverheadCost =
        x => x.Type == 2 || (x.Type >= 200 && x.Type <= 299);

    /// <summary>
    /// First position of a schema's list: Renumber gives the first row 1000 and the second 1001,
    /// and NextSortOrderAsync falls back to it when no order reaches it.
    /// </summary>
    private const int FirstSortOrder = 1000;
    private const string ProductionValuationKey = "fert_bbewertung"; // blank defaults to "S"
    /// <summary>
    /// Serves as both the first SaveAs code and the count of names, so indexes 1 to 10 map to codes
    /// 10 to 19.
    /// </summary>
    private const int FirstSaveAsResultCode = 10;
    /// <summary>
    /// Field name reported when the insertAfter anchor is not in the schema's overhead-cost list.
    /// </summary>
    private const string InsertAfterField = "insertAfter";

    private readonly BeasDbContext beasContext;

    public OverheadCostsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Returns null when no row has the key.
    /// </summary>
    public Task<OverheadCostDto?> GetByKeyAsync(int buchNrId) => Get().FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);

    public async Task<OverheadCostDto> CreateAsync(OverheadCostDto dto, string currentUser, int? insertAfter = null)
    {
        // The trimmed id is used for the domain, the schema check, the uniqueness check and the
        // stored row alike.
        var schemaId = dto.SchemaId?.Trim() ?? string.Empty;
        var domain = OverheadCostMapper.NewDomain(schemaId); 

        OverheadCostMapper.MergeDto(domain, dto);

        // On create, types outside DefaultToggleTypes get the precalculation flag set whatever the
        // DTO sent; UpdateAsync instead keeps the stored flag for them.
        if (!OverheadCostDomain.DefaultToggleTypes.Contains(domain.Type))
        {
            domain.PrecalculationDefault = true;
        }

        // Here an account counts as sent whenever the DTO carries it at all, while UpdateAsync
        // counts only values that differ from the stored ones.
        domain.ApplyRules(
            fullCostAccountSent: dto.AccountFullCost is not null,
            splitAccountSent: dto.AccountMarginalCost is not null || dto.AccountManufacturing is not null);

        // Field validation runs before any database lookup, so field errors surface without
        // touching the schema table.
        domain.Validate();

        if (!await beasContext.CalculationSchemas.AnyAsync(x => x.Code == schemaId))
        {
            throw FieldValidationException.ReferenceNotFound(nameof(dto.SchemaId), "CALCULATION_SCHEMA", schemaId);
        }

        await EnsureDesignationIsFreeAsync(schemaId, domain.Designation);
        await ValidateReferencesAsync(beasContext, domain);

        // The key is drawn and the row saved inside this callback, and the callback's result, the
        // new key, becomes createdId.
        var createdId = await OverheadCostKeys.WriteAsync(beasContext, async () =>
        {
            var nextId = await OverheadCostKeys.NextAsync(beasContext);

            // With an anchor the order stays null here and PlaceAfterAsync sets it; without one
            // the row goes to the end, e.g. a maximum of 1004 gives 1005.
            domain.SortOrder = insertAfter is null ? await NextSortOrderAsync(schemaId) : null;

            var now = DateTime.Now;
            var dbEntity = new OverheadCostDB
            {
                BuchNrId = nextId,
                SchemaId = schemaId,
                Designation = domain.Designation,
                Question = domain.Designation, 
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            OverheadCostMapper.ApplyDomain(dbEntity, domain);
            // The row is added before PlaceAfterAsync so it is tracked when Renumber sets its
            // order. That method's query cannot return it because it is not saved yet, so it is
            // inserted into the list by hand.
            beasContext.OverheadCosts.Add(dbEntity);

            if (insertAfter is { } anchor)
            {
                await PlaceAfterAsync(dbEntity, anchor, currentUser);
            }

            await beasContext.SaveChangesAsync();
            return nextId;
        });

        return Get().First(x => x.BuchNrId == createdId);
    }

    public async Task<OverheadCostDto> UpdateAsync(int buchNrId, OverheadCostDto dto, string currentUser)
    {
        // Tracked load restricted to overhead-cost types, so a key belonging to another row type
        // in the same table is reported as not found.
        var dbEntity = await beasContext.OverheadCosts.Where(IsOverheadCost).FirstOrDefaultAsync(x => x.BuchNrId == buchNrId)
                       ?? throw new EntityNotFoundException("OVERHEAD_COST", buchNrId);
        // The domain is built with the stored row's schema id rather than one taken from the DTO.
        var domain = OverheadCostMapper.FromDtoToDomain(dto, OverheadCostMapper.FromDbToDomain(dbEntity).SchemaId);

        domain.Type = dto.Type ?? OverheadCostMapper.FromDbToDomain(dbEntity).Type;                // an update that omits the type keeps the stored one
        domain.SortOrder = dto.SortOrder ?? OverheadCostMapper.FromDbToDomain(dbEntity).SortOrder; // an update that omits the order keeps the stored one

        if (!OverheadCostDomain.DefaultToggleTypes.Contains(domain.Type))
        {
            domain.PrecalculationDefault = OverheadCostMapper.FromDbToDomain(dbEntity).PrecalculationDefault;
        }

        domain.ApplyRules(
            fullCostAccountSent: OverheadCostDomain.AccountChanged(dto.AccountFullCost, OverheadCostMapper.FromDbToDomain(dbEntity).AccountFullCost),
            splitAccountSent: OverheadCostDomain.AccountChanged(dto.AccountMarginalCost, OverheadCostMapper.FromDbToDomain(dbEntity).AccountMarginalCost)
                                        || OverheadCostDomain.AccountChanged(dto.AccountManufacturing, OverheadCostMapper.FromDbToDomain(dbEntity).AccountManufacturing));

        // validated against the stored type and reference of the row
        domain.Validate(OverheadCostMapper.FromDbToDomain(dbEntity).Type, OverheadCostMapper.FromDbToDomain(dbEntity).Reference);

        // Uniqueness is checked only when the designation changes, and the row's own key is
        // excluded so it does not clash with itself.
        if (domain.Designation != dbEntity.Designation)
        {
            await EnsureDesignationIsFreeAsync(domain.SchemaId, domain.Designation, buchNrId);
        }

        await ValidateReferencesAsync(beasContext, domain);

        // Called before ApplyDomain, while dbEntity still holds the stored designation and
        // question.
        dbEntity.Question = OverheadCostMapper.QuestionAfterUpdate(dbEntity.Designation, dbEntity.Question, domain.Designation);
        OverheadCostMapper.ApplyDomain(dbEntity, domain);
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return Get().First(x => x.BuchNrId == buchNrId);
    }

    public async Task DeleteAsync(int buchNrId)
    {
        var dbEntity = await beasContext.OverheadCosts.Where(IsOverheadCost).FirstOrDefaultAsync(x => x.BuchNrId == buchNrId)
                       ?? throw new EntityNotFoundException("OVERHEAD_COST", buchNrId);
        var schemaId = dbEntity.SchemaId?.Trim() ?? string.Empty;

        var schema = await beasContext.CalculationSchemas.AsNoTracking().FirstOrDefaultAsync(x => x.Code == schemaId);
        // Display columns 1 to 25 are scanned; each column whose user formula points at this key
        // blocks the delete, e.g. columns 3 and 7 give "3, 7". A missing schema yields no blocking
        // columns.
        var usingFormulas = schema is null
            ? new List<int>()
            : Enumerable.Range(1, 25)
                .Where(index => CalculationSchemaMapper.ReadUserFormula(schema, index).ObjectId == buchNrId)
                .ToList();

        if (usingFormulas.Count > 0)
        {
            var formulas = string.Join(", ", usingFormulas);
            
            throw new BusinessRuleException(
                "OVERHEAD_COST_USED_IN_FORMULA",
                "SYSTEM.MESSAGES.ERRORS.OVERHEAD_COST_USED_IN_FORMULA",
                $"Overhead cost {buchNrId} is shown in display column(s) {formulas} of schema '{schemaId}'.")
            {
                Params = new Dictionary<string, object?>
                {
                    ["key"] = buchNrId,
                    ["schema"] = schemaId,
                    ["formulas"] = usingFormulas
                },
                MessageParams = new Dictionary<string, object?>
                {
                    ["designation"] = dbEntity.Designation,
                    ["schema"] = schemaId,
                    ["formulas"] = formulas
                }
            };
        }

        // Material group surcharge rows referencing this entry are removed in the same save.
        var surcharges = await beasContext.MaterialGroupSurcharges
            .Where(x => x.SchemaId == schemaId && x.EntryNumber == buchNrId)
            .ToListAsync();

        // Surcharges and the row are removed by one SaveChangesAsync, so they are written
        // together.
        beasContext.MaterialGroupSurcharges.RemoveRange(surcharges);
        beasContext.OverheadCosts.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    public async Task<OverheadCostDto> CopyAsync(int buchNrId, OverheadCostCopyDto dto, string currentUser)
    {
        var designation = dto.Designation?.Trim();
        // The designation is trimmed, required and at most 255 characters long; any failure throws
        // before the source row is loaded.
        new FieldErrors().Required(nameof(dto.Designation), designation).MaxLength(nameof(dto.Designation), designation, 255).ThrowIfAny();

        var source = await beasContext.OverheadCosts.AsNoTracking().Where(IsOverheadCost).FirstOrDefaultAsync(x => x.BuchNrId == buchNrId)
                     ?? throw new EntityNotFoundException("OVERHEAD_COST", buchNrId);
        var schemaId = source.SchemaId?.Trim() ?? string.Empty;

        // Uniqueness is checked in the source's schema, because that is where the clone is stored.
        await EnsureDesignationIsFreeAsync(schemaId, designation);

        var copyId = await OverheadCostKeys.WriteAsync(beasContext, async () =>
        {
            var nextId = await OverheadCostKeys.NextAsync(beasContext);
            var clone = OverheadCostMapper.Copy(source, nextId, schemaId, designation, currentUser, DateTime.Now);

            beasContext.OverheadCosts.Add(clone);
            await PlaceAfterAsync(clone, buchNrId, currentUser); // the clone sits right behind its source

            await beasContext.SaveChangesAsync();
            return nextId;
        });

        return Get().First(x => x.BuchNrId == copyId);
    }

    public async Task ReorderAsync(OverheadCostReorderDto dto, string currentUser)
    {
        // A missing list is rejected, while an empty list is allowed and only renumbers the
        // current order.
        if (dto.OrderedIds is null)
        {
            throw FieldValidationException.Required(nameof(dto.OrderedIds));
        }

        var orderedIds = dto.OrderedIds;
        var schemaId = dto.SchemaId?.Trim() ?? string.Empty;

        if (!await beasContext.CalculationSchemas.AsNoTracking().AnyAsync(x => x.Code == schemaId))
        {
            throw FieldValidationException.ReferenceNotFound(nameof(dto.SchemaId), "CALCULATION_SCHEMA", schemaId);
        }
        
        // Tracked query (not AsNoTracking): the new sequence is written back by the SaveChangesAsync below.
        var rows = await OverheadRowsInListOrderAsync(schemaId);

        var byId = rows.ToDictionary(x => x.BuchNrId);
        // Any id outside the schema's overhead-cost list, or any duplicate, rejects the whole
        // request before anything is renumbered.
        var unknownIds = orderedIds.Where(id => !byId.ContainsKey(id)).ToList();

        if (unknownIds.Count > 0 || orderedIds.Distinct().Count() != orderedIds.Count)
        {
            throw new ValidationException(new ValidationResult(
                $"OrderedIds must be distinct overhead costs of schema '{schemaId}'; not in it: {string.Join(", ", unknownIds)}.",
                [nameof(dto.OrderedIds)]), null, null);
        }

        // Listed rows come first in the given order and unlisted rows keep their relative order
        // behind them, e.g. rows 5, 6, 7 with [7] become 7, 5, 6 at 1000, 1001, 1002.
        List<OverheadCostDB> ordered = [.. orderedIds.Select(id => byId[id])];
        ordered.AddRange(rows.Where(row => !orderedIds.Contains(row.BuchNrId)));

        Renumber(ordered, currentUser);

        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// The option lists for the "Overhead costs" tile: the SaveAs result names, the continuous
    /// inventory and WIP switches of the company, the user defined field labels and the
    /// production valuation.
    /// </summary>
    public async Task<OverheadCostOptionsDto> GetOptionsAsync()
    {
        var resultNames = await PostCalculationResultNames.ReadAsync(beasContext);

        // Only setup rows with a blank user are read. Ids are trimmed and grouped, and the first
        // value of each group is kept when an id appears more than once.
        var indirekte = (await beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => (s.VariableId.StartsWith("pktyp_udf") || s.VariableId.StartsWith(ProductionValuationKey)) && s.User.Trim() == string.Empty)
            .Select(s => new { s.VariableId, s.Value })
            .ToListAsync())
            .GroupBy(s => s.VariableId.Trim())
            .ToDictionary(group => group.Key, group => group.First().Value);

        // Takes the first company row; with none, both flags below come out false.
        var info = await beasContext.CompanyInfo.AsNoTracking()
            .Select(c => new CompanyFlags(c.ContinuousInventory, c.UseProdWip))
            .FirstOrDefaultAsync();

        return new OverheadCostOptionsDto
        {
            SaveAsNames = Enumerable.Range(1, FirstSaveAsResultCode)
                .Select(index => new OverheadCostSaveAsNameDto { Code = FirstSaveAsResultCode + index - 1, Name = resultNames.GetValueOrDefault(index) })
                .ToList(),
            ContinuousInventory = ContinuousInventory.IsOn(info?.ContinuousInventory),
            UseProdWip = info?.UseProdWip?.Trim() == "Y",
            UdfLabels = Enumerable.Range(1, 4).Select(index => SetupText(indirekte, $"pktyp_udf{index}")).ToList(),
            ProductionValuation = SetupText(indirekte, ProductionValuationKey)?.ToUpperInvariant() ?? "S"
        };
    }

    /// <summary>
    /// Missing, blank or whitespace values become null so callers can apply their own defaults;
    /// other values are trimmed.
    /// </summary>
    private static string? SetupText(IReadOnlyDictionary<string, string> setup, string variableId)
        => setup.TryGetValue(variableId, out var value) && !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;

    /// <summary>
    /// Rows with equal sort orders are ordered by key, so the list order used for renumbering is
    /// deterministic.
    /// </summary>
    private Task<List<OverheadCostDB>> OverheadRowsInListOrderAsync(string schemaId)
        => beasContext.OverheadCosts
            .Where(IsOverheadCost).Where(x => x.SchemaId == schemaId)
            .OrderBy(x => x.SortOrder).ThenBy(x => x.BuchNrId)
            .ToListAsync();

    /// <summary>
    /// Places the new row behind the anchor row and renumbers the overhead-cost rows of its schema.
    /// </summary>
    private async Task PlaceAfterAsync(OverheadCostDB newRow, int anchorId, string currentUser)
    {
        var rows = await OverheadRowsInListOrderAsync(newRow.SchemaId);
        var anchorIndex = rows.FindIndex(x => x.BuchNrId == anchorId);

        // The anchor must be an overhead-cost row of the same schema. The throw comes before the
        // callers' SaveChangesAsync, so the added row is not saved.
        if (anchorIndex < 0)
        {
            throw FieldValidationException.ReferenceNotFound(InsertAfterField, "OVERHEAD_COST", anchorId);
        }

        // For example, an anchor at index 2 puts the new row at index 3, and the rows behind it
        // move back by one.
        rows.Insert(anchorIndex + 1, newRow);

        Renumber(rows, currentUser);
    }

    /// <summary>
    /// Only rows whose order changes get a new modified timestamp and user; rows already at 1000
    /// plus their index stay untouched.
    /// </summary>
    private static void Renumber(IReadOnlyList<OverheadCostDB> ordered, string currentUser)
    {
        var now = DateTime.Now;

        for (var index = 0; index < ordered.Count; index++)
        {
            var order = FirstSortOrder + index;

            if (ordered[index].SortOrder != order)
            {
                ordered[index].SortOrder = order;
                ordered[index].ModifiedTimestamp = now;
                ordered[index].ModifiedUser = currentUser;
            }
        }
    }

    private async Task<int> NextSortOrderAsync(string schemaId)
    {
        var maxOrder = await beasContext.OverheadCosts.AsNoTracking()
            .Where(x => x.SchemaId == schemaId)
            .MaxAsync(x => x.SortOrder);

        // No rows, or a maximum below 1000, gives 1000; otherwise the result is the maximum plus
        // one, e.g. 1012 gives 1013.
        return maxOrder is null or < FirstSortOrder ? FirstSortOrder : maxOrder.Value + 1;
    }

    /// <summary>
    /// Checks apply only to type 2. With reference 99, a script id must exist among calculation
    /// scripts. A non-empty time type id or group must exist in the time type table or the group
    /// table, depending on which reference set contains the reference.
    /// </summary>
    internal static async Task ValidateReferencesAsync(BeasDbContext beasContext, OverheadCostDomain domain)
    {
        if (domain.Type == 2 && domain.Reference == 99 && domain.ScriptId is { } scriptId
            && !await beasContext.CalculationScripts.AsNoTracking().AnyAsync(x => x.ScriptId == scriptId))
        {
            throw FieldValidationException.ReferenceNotFound(nameof(domain.ScriptId), "CALCULATION_SCRIPT", scriptId);
        }

        if (domain.Type == 2 && domain.Reference is { } costElementReference
            && OverheadCostDomain.CostElementReferences.Contains(costElementReference) && domain.TimeTypeIdOrGroup is { Length: > 0 } costElement
            && !await beasContext.TimeTypes.AsNoTracking().AnyAsync(x => x.Code == costElement))
        {
            throw FieldValidationException.ReferenceNotFound(nameof(domain.TimeTypeIdOrGroup), "COST_ELEMENT", costElement);
        }

        if (domain.Type == 2 && domain.Reference is { } groupReference
            && OverheadCostDomain.CostElementGroupReferences.Contains(groupReference) && domain.TimeTypeIdOrGroup is { Length: > 0 } group
            && !await beasContext.TimeTypeGroups.AsNoTracking().AnyAsync(x => x.Code == group))
        {
            throw FieldValidationException.ReferenceNotFound(nameof(domain.TimeTypeIdOrGroup), "COST_ELEMENT_GROUP", group);
        }
    }

    private async Task EnsureDesignationIsFreeAsync(string schemaId, string designation, int? exceptBuchNrId = null)
    {
        // The comparison uses the exact designation within one schema. Update passes its own key
        // so the row is not counted against itself; create and copy pass none.
        var taken = exceptBuchNrId is { } ownId
            ? await beasContext.OverheadCosts.AsNoTracking().AnyAsync(x => x.SchemaId == schemaId && x.Designation == designation && x.BuchNrId != ownId)
            : await beasContext.OverheadCosts.AsNoTracking().AnyAsync(x => x.SchemaId == schemaId && x.Designation == designation);

        if (taken)
        {
            new FieldErrors().AlreadyUsed(nameof(OverheadCostDB.Designation), designation, null).ThrowIfAny();
        }
    }

    /// <summary>
    /// Carries the two company columns read by GetOptionsAsync.
    /// </summary>
    private sealed record CompanyFlags(string? ContinuousInventory, string? UseProdWip);
}
