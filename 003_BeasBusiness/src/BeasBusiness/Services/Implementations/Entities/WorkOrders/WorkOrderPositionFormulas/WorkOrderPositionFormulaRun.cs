/*
 * Recalculates the CAFT formula assignments of one work order position and, recursively, of its
 * sub-assembly positions, writing the results into material and routing rows. WalkPositionAsync
 * loads the position, walks its materials in BomLineId order and then its routings in PosId order.
 * For each material it descends into the matching sub-assembly position inside a fresh
 * variable-stack layer. Each assignment goes through the resolver, and the outcome lands in
 * Changes, Skipped or UnresolvedVariables. Materials whose item field changed are queued, and
 * CascadeChangedItemsAsync must be called once the walk has finished to fill in their item-master
 * fields. RecordAnswerLookup tags its entries with the target of the most recent ApplyAssignments
 * call.
 */
using System.Globalization;

using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Configurator;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderPositionFormulas;

/// <summary>
/// Carries out one complete recalculation run. The recursion depth, the variable
/// stack and the per-row change bookkeeping live here so that the caller only sees
/// the finished run.
/// </summary>
internal sealed class WorkOrderPositionFormulaRun
{
    /// <summary>
    /// WalkPositionAsync returns without doing anything once the level passes this value, and each
    /// sub-assembly adds one level; starting at 0, levels 0 through 20 are walked, 21 in all.
    /// </summary>
    private const int MaxLevels = 20;
    /// <summary>
    /// These two strings fill the Target of every change, skip and variable entry, and they are the
    /// values currentTarget takes.
    /// </summary>
    private const string TargetMaterial = "Material";
    private const string TargetRouting = "Routing";

    private readonly BeasBusiness.Data.BeasDbContext beasContext;
    private readonly CaftResolver resolver;
    private readonly CaftVariableStack stack;

    /// <summary>
    /// One writer per row type is built for the run and reused for every row of that type.
    /// </summary>
    private readonly CaftColumnWriter materialWriter;
    private readonly CaftColumnWriter routingWriter;

    /// <summary>
    /// Items that a CAFT run changed, together with their row. They are cascaded to
    /// the item master only after the whole recursive walk has finished, so that the
    /// cascade runs exactly once per changed item even when a material is walked more
    /// than once in a break-down.
    /// </summary>
    private readonly List<(WorkOrderMaterialDB Material, CaftRowContext Context, string Origin, HashSet<string> AssignedFields)> changedItems = new();

    /// <summary>
    /// Holds one entry per formula write whose stored value actually changed, plus one per field
    /// filled in from the item master.
    /// </summary>
    internal List<WorkOrderPositionFormulaChangeDto> Changes { get; } = new();

    /// <summary>
    /// Deduplicated by trimmed variable name (ignoring case) together with scope line, so a
    /// variable asked for by several rows appears once.
    /// </summary>
    internal List<WorkOrderPositionFormulaVariableDto> UnresolvedVariables { get; } = new();

    /// <summary>
    /// Collects closed lines, description placeholders, unsupported or failing formulas, failed
    /// writes and items missing from the item master.
    /// </summary>
    internal List<WorkOrderPositionFormulaSkippedDto> Skipped { get; } = new();

    /// <summary>
    /// Deduplicated the same way as UnresolvedVariables.
    /// </summary>
    internal List<WorkOrderPositionFormulaVariableDto> AnswerLookups { get; } = new();

    /// <summary>
    /// Set by every ApplyAssignments call; it only matters to RecordAnswerLookup, which has no
    /// target of its own.
    /// </summary>
    private string currentTarget = TargetMaterial;

    internal WorkOrderPositionFormulaRun(BeasDbContext beasContext, CaftResolver resolver, CaftVariableStack stack)
    {
        this.beasContext = beasContext;
        this.resolver = resolver;
        this.stack = stack;
        this.materialWriter = new CaftColumnWriter(typeof(WorkOrderMaterialDB));
        this.routingWriter = new CaftColumnWriter(typeof(WorkOrderRoutingDB));
    }

    /// <summary>
    /// A position that does not exist returns silently, with no Skipped entry. The quantity passed
    /// on is consumption plus waste with nulls read as zero, so 5 consumption and no waste gives 5.
    /// </summary>
    internal async Task WalkPositionAsync(int docEntry, int lineNumber, int level, CancellationToken ct)
    {
        if (level > MaxLevels)
        {
            return;
        }

        PositionFacts? position = await this.beasContext.WorkOrdersPositions
                                            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
                                            .Select(p => new PositionFacts(p.ItemCode, p.Configuration,
                                                                           (p.QuantityConsumption ?? 0m) + (p.QuantityWaste ?? 0m)))
                                            .FirstOrDefaultAsync(ct);

        if (position is null)
        {
            return;
        }

        // Materials come first, so every sub-assembly below this position is fully walked before
        // this position's own routings are evaluated.
        await this.WalkMaterialsAsync(docEntry, lineNumber, position, level, ct);
        await this.WalkRoutingsAsync(docEntry, lineNumber, position, ct);
    }

    private async Task WalkMaterialsAsync(int docEntry, int lineNumber, PositionFacts position, int level, CancellationToken ct)
    {
        // These are the rows that get written to; unlike the sub-position lookup below, this query
        // does not use AsNoTracking.
        List<WorkOrderMaterialDB> materials = await this.beasContext.WorkOrderMaterials
                                                    .Where(m => m.DocEntry == docEntry && m.LineNumber == lineNumber)
                                                    .OrderBy(m => m.BomLineId)
                                                    .ToListAsync(ct);

        foreach (WorkOrderMaterialDB material in materials)
        {
            // A material without CAFT text gets no Skipped entry, and its sub-assembly is not
            // descended into either; the same is true of a closed material.
            if (string.IsNullOrWhiteSpace(material.CaftInfo))
            {
                continue;
            }

            if (material.Closed)
            {
                this.Skipped.Add(new WorkOrderPositionFormulaSkippedDto
                {
                    LineNumber = lineNumber,
                    PositionId = material.BomLineId,
                    Target = TargetMaterial,
                    Field = "abgkz",
                    Origin = "closed",
                    Reason = "The BOM line is closed, so its formulas were not recalculated.",
                    ReasonCode = "BOM_LINE_CLOSED",
                });
                continue;
            }

            // The material's context carries the material's own item code, while routing rows get
            // the position's item code.
            this.ApplyAssignments(material, this.materialWriter, TargetMaterial,
                                  CaftInfoParser.Parse(material.CaftInfo),
                                  BuildContext(material, docEntry, lineNumber, material.BomLineId, material.ItemCode, position));

            // The sub-assembly is the first position in the same document whose parent line is
            // this line and whose parent operation id equals this material's BomLineId. Only that
            // first match is walked.
            var subItemNumber = await this.beasContext.WorkOrdersPositions.AsNoTracking()
                                    .Where(p => p.DocEntry == docEntry
                                             && p.ParentLineNumber == lineNumber
                                             && p.ParentOperationId == material.BomLineId)
                                    .Select(p => new { p.LineNumber, p.Closed })
                                    .FirstOrDefaultAsync(ct);

            // No child position means the material is a leaf, so there is nothing further to
            // recalculate below it.
            if (subItemNumber is null)
            {
                continue;
            }

            if (subItemNumber.Closed)
            {
                this.Skipped.Add(new WorkOrderPositionFormulaSkippedDto
                {
                    LineNumber = lineNumber,
                    PositionId = material.BomLineId,
                    Target = TargetMaterial,
                    Field = "abgkz",
                    Origin = "closed",
                    Reason = $"Sub-assembly position {subItemNumber.LineNumber} is closed, so it was not recalculated.",
                    ReasonCode = "SUBASSEMBLY_CLOSED",
                    ReasonParameters = new Dictionary<string, string>
                    {
                        ["position"] = subItemNumber.LineNumber.ToString(CultureInfo.InvariantCulture),
                    },
                });
                continue;
            }

            // A child has its own answer set, so its variables must not see the
            // calling operation's answers or old value.
            this.stack.Push();
            // The recursion reuses this same run object, so changes, skips and queued items from
            // every level collect in the same lists.
            await this.WalkPositionAsync(docEntry, subItemNumber.LineNumber, level + 1, ct);
            this.stack.Pop();
        }
    }

    private async Task WalkRoutingsAsync(int docEntry, int lineNumber, PositionFacts position, CancellationToken ct)
    {
        List<WorkOrderRoutingDB> routings = await this.beasContext.WorkOrderRoutings
                                                .Where(r => r.DocEntry == docEntry && r.LineNumber == lineNumber)
                                                .OrderBy(r => r.PosId)
                                                .ToListAsync(ct);

        foreach (WorkOrderRoutingDB routing in routings)
        {
            // A description placeholder is recorded before anything else, because it
            // is true of every operation that carries one even when the operation has
            // no CAFT formulas to recalculate.
            if ((routing.Description ?? string.Empty).Contains('<'))
            {
                // The check fires on any '<' character in the description, and the entry is added
                // whether or not the operation is closed.
                this.Skipped.Add(new WorkOrderPositionFormulaSkippedDto
                {
                    LineNumber = lineNumber,
                    PositionId = routing.PosId,
                    Target = TargetRouting,
                    Field = "bez",
                    Origin = "placeholder",
                    Reason = "The operation description contains a <...> placeholder; placeholder substitution is not implemented, so the description was left as it is.",
                    ReasonCode = "DESCRIPTION_PLACEHOLDER",
                });
            }

            // A routing without CAFT text is passed over without a further entry once the
            // placeholder check has run.
            if (string.IsNullOrWhiteSpace(routing.CaftInfo))
            {
                continue;
            }

            if (routing.Closed)
            {
                this.Skipped.Add(new WorkOrderPositionFormulaSkippedDto
                {
                    LineNumber = lineNumber,
                    PositionId = routing.PosId,
                    Target = TargetRouting,
                    Field = "abgkz",
                    Origin = "closed",
                    Reason = "The routing operation is closed, so its formulas were not recalculated.",
                    ReasonCode = "OPERATION_CLOSED",
                });
                continue;
            }

            // Unlike materials, routing rows never queue an item-master cascade, because Write
            // only does that for material rows.
            this.ApplyAssignments(routing, this.routingWriter, TargetRouting,
                                  CaftInfoParser.Parse(routing.CaftInfo),
                                  BuildContext(routing, docEntry, lineNumber, routing.PosId, position.ItemCode, position));
        }
    }

    /// <summary>
    /// Evaluates the parsed assignments of one row in order. The assignedFields set is new for each
    /// row and ignores case. Write hands this same set to the cascade queue by reference, so fields
    /// assigned later in this loop also count as assigned when the cascade runs.
    /// </summary>
    private void ApplyAssignments(object row, CaftColumnWriter writer, string target,
                                  IReadOnlyList<CaftAssignment> assignments, CaftRowContext baseContext)
    {
        HashSet<string> assignedFields = new(StringComparer.OrdinalIgnoreCase);
        this.currentTarget = target;

        foreach (CaftAssignment assignment in assignments)
        {
            // The with-copy only replaces Field and shares the BeasVariables collection with
            // baseContext, so e_ values stored further down are seen by later assignments of this
            // row.
            CaftRowContext context = baseContext with { Field = assignment.Field };
            // Origin joins the assignment's source type and source name with a colon and tags
            // every entry this assignment produces.
            string origin = $"{assignment.SourceType}:{assignment.SourceName}";

            // Record the field before evaluating it, so that even a value that fails
            // outright still counts as a field the run takes charge of.
            assignedFields.Add(assignment.Field);

            CaftResolution resolution;
            try
            {
                // Only CaftEvaluationException is turned into an unsupported result; any other
                // exception leaves the run.
                resolution = this.resolver.Resolve(assignment, context);
            }
            catch (CaftEvaluationException ex)
            {
                resolution = CaftResolution.Unsupported(ex.Message);
            }

            if (resolution.IsUnsupported)
            {
                // The reason code falls back to FAILED when the resolver gives none. When no
                // details are given, the reason text itself becomes the single "detail" parameter.
                this.Skipped.Add(new WorkOrderPositionFormulaSkippedDto
                {
                    LineNumber = context.LineNumber,
                    PositionId = context.PositionId,
                    Target = target,
                    Field = assignment.Field,
                    Origin = origin,
                    Reason = resolution.UnsupportedReason,
                    ReasonCode = resolution.UnsupportedCode ?? "FAILED",
                    ReasonParameters = resolution.UnsupportedDetails.Count == 0
                        ? new Dictionary<string, string> { ["detail"] = resolution.UnsupportedReason }
                        : resolution.UnsupportedDetails.ToDictionary(d => d.Name, d => d.Value),
                });
                continue;
            }

            // A value that still needs user input is recorded as unresolved; nothing is written
            // and no e_ variable is set for it.
            if (resolution.NeedsInput)
            {
                this.RecordUnresolved(resolution, context, target);
                continue;
            }

            // Write reports nothing back, so the e_ variable below is set even when the write
            // failed or left the value unchanged.
            this.Write(row, writer, target, assignment, context, origin, resolution.Value, assignedFields);

            // The next formula in the same document sees this value as its `e_`
            // variable; the stack still layers it with the operation's own variables.
            baseContext.BeasVariables[$"e_{assignment.Field.ToLowerInvariant()}"] = resolution.Value ?? string.Empty;
        }
    }

    /// <summary>
    /// Writes one resolved value into the row. A write that fails becomes a Skipped entry, and a
    /// write that leaves the value unchanged is not recorded. A real change is added to Changes
    /// and, for item fields on materials, queued for the item-master cascade.
    /// </summary>
    private void Write(object row, CaftColumnWriter writer, string target, CaftAssignment assignment,
                       CaftRowContext context, string origin, string? value, HashSet<string> assignedFields)
    {
        CaftWriteOutcome outcome = writer.Write(row, assignment.Field, value);

        if (!outcome.Succeeded)
        {
            this.Skipped.Add(new WorkOrderPositionFormulaSkippedDto
            {
                LineNumber = context.LineNumber,
                PositionId = context.PositionId,
                Target = target,
                Field = assignment.Field,
                Origin = origin,
                Reason = outcome.Failure,
                ReasonCode = "FAILED",
                ReasonParameters = new Dictionary<string, string> { ["detail"] = outcome.Failure },
            });
            return;
        }

        // An unchanged value also queues no cascade, so rewriting the same item code does not
        // refresh the item-derived fields.
        if (!outcome.Changed)
        {
            return;
        }

        this.Changes.Add(new WorkOrderPositionFormulaChangeDto
        {
            LineNumber = context.LineNumber,
            PositionId = context.PositionId,
            Target = target,
            Field = assignment.Field,
            PreviousValue = outcome.Previous,
            NewValue = outcome.Written,
            Origin = origin,
        });

        // The tuple is queued once per changed item field. If a row changes both art1_id and
        // itemcode it is queued twice, but on the second pass the values already match and nothing
        // new is recorded.
        if (row is WorkOrderMaterialDB material && IsItemField(assignment.Field))
        {
            this.changedItems.Add((material, context, origin, assignedFields));
        }
    }

    /// <summary>
    /// Matches art1_id or itemcode, ignoring case.
    /// </summary>
    private static bool IsItemField(string field)
        => string.Equals(field, "art1_id", StringComparison.OrdinalIgnoreCase)
        || string.Equals(field, "itemcode", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Cascades every material a CAFT run actually changed to the item master, once
    /// per item. Only fields the CAFT text left unassigned are filled in; a field it
    /// assigned itself is already in the change list and stays as it was written.
    /// </summary>
    internal async Task CascadeChangedItemsAsync(CancellationToken ct)
    {
        // If nothing was queued, the item master is not queried at all.
        if (this.changedItems.Count == 0)
        {
            return;
        }

        // Item codes are trimmed, blank codes are dropped and duplicates are removed ignoring
        // case, so the query asks for each code once.
        List<string> itemCodes = this.changedItems.Select(entry => entry.Material.ItemCode)
                                                  .Where(code => !string.IsNullOrWhiteSpace(code))
                                                  .Select(code => code.Trim())
                                                  .Distinct(StringComparer.OrdinalIgnoreCase)
                                                  .ToList();

        // Rows are grouped by trimmed code ignoring case and the first row of each group is kept,
        // so the lookup below matches the material's trimmed code regardless of case.
        Dictionary<string, CaftItemSnapshot> itemsByCode = (await this.beasContext.Items.AsNoTracking()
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
                                                                         Height = i.PurchaseHeight,
                                                                     })
                                                                     .ToListAsync(ct))
                                                              .GroupBy(i => i.ItemCode.Trim(), StringComparer.OrdinalIgnoreCase)
                                                              .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        foreach ((WorkOrderMaterialDB material, CaftRowContext context, string origin, HashSet<string> assignedFields) in this.changedItems)
        {
            // A blank or null item code becomes an empty string, is not found, and is reported as
            // ITEM_NOT_IN_MASTER.
            string itemCode = (material.ItemCode ?? string.Empty).Trim();

            if (!itemsByCode.TryGetValue(itemCode, out CaftItemSnapshot? item))
            {
                this.Skipped.Add(new WorkOrderPositionFormulaSkippedDto
                {
                    LineNumber = context.LineNumber,
                    PositionId = context.PositionId,
                    Target = TargetMaterial,
                    Field = "itemname",
                    Origin = origin,
                    Reason = $"Item '{itemCode}' is not in the item master, so the row's item-derived fields were left unchanged.",
                    ReasonCode = "ITEM_NOT_IN_MASTER",
                    ReasonParameters = new Dictionary<string, string> { ["itemCode"] = itemCode },
                });
                continue;
            }

            // Each cascade compares and writes one field on its own, so only the fields that
            // differ produce change entries.
            this.CascadeField(context, assignedFields, "itemname", item.ItemName, () => material.ItemName, v => material.ItemName = v);
            this.CascadeField(context, assignedFields, "wst_id", item.RawMaterialCode, () => material.RawMaterialId, v => material.RawMaterialId = v);
            this.CascadeField(context, assignedFields, "u_znr", item.DrawingNumber, () => material.DrawingNumber, v => material.DrawingNumber = v);
            this.CascadeDimension(context, assignedFields, "abm1", item.Length, () => material.Dimension1, v => material.Dimension1 = v);
            this.CascadeDimension(context, assignedFields, "abm2", item.Width, () => material.Dimension2, v => material.Dimension2 = v);
            this.CascadeDimension(context, assignedFields, "abm3", item.Height, () => material.Dimension3, v => material.Dimension3 = v);
        }
    }

    /// <summary>
    /// A field the row's CAFT text assigned keeps its formula value. Null and empty string count as
    /// equal, while other text is compared ordinally and case-sensitively, so a null field facing
    /// an empty master value is left as it is.
    /// </summary>
    private void CascadeField(CaftRowContext context, HashSet<string> assignedFields, string field, string? value,
                              Func<string?> read, Action<string?> write)
    {
        if (assignedFields.Contains(field))
        {
            return;
        }

        string? previous = read();

        if (string.Equals(previous ?? string.Empty, value ?? string.Empty, StringComparison.Ordinal))
        {
            return;
        }

        write(value);
        this.RecordCascade(context, field, previous, value);
    }

    /// <summary>
    /// Decimal equality ignores scale, so 2.50 and 2.5 count as the same and nothing is written. A
    /// change is recorded with up to ten decimals and no trailing zeros: 2.50 becomes "2.5" and 3
    /// becomes "3".
    /// </summary>
    private void CascadeDimension(CaftRowContext context, HashSet<string> assignedFields, string field, decimal? value,
                                  Func<decimal?> read, Action<decimal?> write)
    {
        if (assignedFields.Contains(field))
        {
            return;
        }

        decimal? previous = read();

        if (previous == value)
        {
            return;
        }

        write(value);
        this.RecordCascade(context, field, previous?.ToString("0.##########", CultureInfo.InvariantCulture),
                           value?.ToString("0.##########", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The "item-master" origin keeps cascaded changes apart from formula writes, whose origin is
    /// source type and name.
    /// </summary>
    private void RecordCascade(CaftRowContext context, string field, string? previous, string? value)
    {
        this.Changes.Add(new WorkOrderPositionFormulaChangeDto
        {
            LineNumber = context.LineNumber,
            PositionId = context.PositionId,
            Target = TargetMaterial,
            Field = field,
            PreviousValue = previous,
            NewValue = value,
            Origin = "item-master",
        });
    }

    /// <summary>
    /// PendingVariable is assumed to be set whenever NeedsInput is true, and it is dereferenced
    /// without a check.
    /// </summary>
    private void RecordUnresolved(CaftResolution resolution, CaftRowContext context, string target)
        => AddOnce(this.UnresolvedVariables, resolution.PendingVariable!, resolution.PendingScopeLineNumber,
                   resolution.PendingFormula, context, target);

    /// <summary>
    /// Records an <c>ANTWORT(...)</c> call evaluated with a stored answer, so an
    /// answer-back request can supply the question catalogue without having to
    /// evaluate the formula a second time.
    /// </summary>
    internal void RecordAnswerLookup(CaftAnswerLookup lookup)
        => AddOnce(this.AnswerLookups, lookup.Variable, lookup.ScopeLineNumber, lookup.Formula, lookup.Context, this.currentTarget);

    /// <summary>
    /// When an entry with the same name and scope line already exists, the first one's formula,
    /// position and target are kept and later ones are dropped. A blank description falls back to
    /// the variable name, and the text fields are trimmed.
    /// </summary>
    private static void AddOnce(List<WorkOrderPositionFormulaVariableDto> list, CaftVariableDefinition variable,
                                int scopeLineNumber, string? formula, CaftRowContext context, string target)
    {
        string key = variable.Name.Trim();

        if (list.Any(v => string.Equals(v.VariableId, key, StringComparison.OrdinalIgnoreCase)
                       && v.ScopeLineNumber == scopeLineNumber))
        {
            return;
        }

        list.Add(new WorkOrderPositionFormulaVariableDto
        {
            VariableId = key,
            Description = string.IsNullOrWhiteSpace(variable.Description) ? key : variable.Description.Trim(),
            Unit = variable.Unit?.Trim(),
            ColumnType = variable.ColumnType?.Trim(),
            Decimals = variable.Decimals,
            Choices = variable.Choices?.Trim(),
            ScopeLineNumber = scopeLineNumber,
            Formula = formula?.Trim(),
            PositionId = context.PositionId,
            LineNumber = context.LineNumber,
            Target = target,
        });
    }

    /// <summary>
    /// Every assignment of a row starts from this context; ApplyAssignments then only changes its
    /// Field.
    /// </summary>
    private static CaftRowContext BuildContext(object row, int docEntry, int lineNumber, int positionId, string itemCode, PositionFacts position)
        => CaftRowContext.ForRow(row, docEntry, lineNumber, positionId, itemCode, position.Variant, position.Quantity);

    /// <summary>
    /// Variant comes from the position's Configuration, and Quantity is consumption plus waste.
    /// </summary>
    private record PositionFacts(string ItemCode, string Variant, decimal Quantity);
}
