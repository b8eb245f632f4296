using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

/// <summary>
/// BeasWOCfgVarE link-row maintenance (raw EF, the project's SBO_SP_* rule). WOCfgVarE rows are
/// copies at (DocEntry, LineNumber) — the production twin of U_beas_PM, so the same header-edit guard
/// applies (the RenrizaOperationException/409 shape of the attachment link rows' one-brain rule): a closed
/// order or a closed position may not be touched. The desktop's keep-from-DB-unless-changed replace
/// IS the upsert over the whole position set.
/// </summary>
public partial class WorkOrderConfigVarEntriesService : IWorkOrderConfigVarEntriesRepository
{
    /// <summary>
    /// Read-only projection of one target's rows to DTOs; ReplaceAsync reuses it so that its result
    /// shows what was actually saved.
    /// </summary>
    public Task<List<WorkOrderConfigVarEntryDto>> GetByPositionAsync(int docEntry, int lineNumber, CancellationToken ct = default) => beasContext.WorkOrderConfigVarEntries.AsNoTracking().Where(e => e.DocEntry == docEntry && e.LineNumber == lineNumber).Select(global::BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderConfigVarEntry.WorkOrderConfigVarEntryMapper.FromDbToDto).ToListAsync(ct);
    private readonly BeasDbContext beasContext;

    public WorkOrderConfigVarEntriesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<List<WorkOrderConfigVarEntryDto>> ReplaceAsync(
        int docEntry, int lineNumber, IReadOnlyList<WorkOrderConfigVarEntryDto> rows,
        CancellationToken ct = default)
    {
        // Line number 0 addresses the order header, so the closed check runs on the work order
        // itself; any other number must name an existing position.
        if (lineNumber == 0)
        {
            var order = await beasContext.WorkOrders.AsNoTracking()
                .Where(o => o.DocEntry == docEntry)
                .Select(o => (bool?)o.Closed)
                .FirstOrDefaultAsync(ct);
            if (order == null)
                throw new EntityNotFoundException("WORK_ORDER", docEntry);
            if (order.Value)
                throw new RenrizaOperationException("Variables cannot be changed on a closed work order.", 409);
        }
        else
        {
            var position = await beasContext.WorkOrdersPositions.AsNoTracking()
                .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct);
            if (position == null)
                throw new EntityNotFoundException("WORK_ORDER_POSITION", docEntry, lineNumber);
            if (position.Closed)
                throw new RenrizaOperationException("Variables cannot be changed on a closed work order position.", 409);
        }

        var submitted = new Dictionary<string, WorkOrderConfigVarEntryDomain>(StringComparer.Ordinal);
        foreach (var dto in rows)
        {
            // The caller's DTOs are changed here: DocEntry and LineNumber are overwritten with the
            // target, so no row can point at another order or position.
            dto.DocEntry = docEntry;
            dto.LineNumber = lineNumber;
            var domain = WorkOrderConfigVarEntryMapper.FromDtoToDomain(dto);
            domain.Validate();
            var key = domain.VariableId.Trim(); // SAP-trimmed identity — ' a' and 'a' are one variable
            // A duplicate, even one that differs only by surrounding spaces, throws before the
            // stored rows are read or changed.
            if (!submitted.TryAdd(key, domain))
                throw new InvalidOperationException($"Variable '{key}' is listed more than once.");
        }

        // Loaded with tracking so that the Entry assignments and removals below are saved.
        // Example: stored a and b, submitted " a" and c — a gets the new Entry and keeps its
        // stored id, b is deleted and c is added. An empty list deletes every row of the target.
        var existing = await beasContext.WorkOrderConfigVarEntries
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .ToListAsync(ct);
        foreach (var row in existing)
        {
            if (submitted.TryGetValue(row.VariableId.Trim(), out var s))
            {
                row.Entry = s.Entry; // in place — the exact key is already where selection seeding wants it
                // Removing the match leaves only new variables in submitted for the insert loop.
                submitted.Remove(row.VariableId.Trim());
            }
            else
                beasContext.WorkOrderConfigVarEntries.Remove(row); // desktop primary-key NOT_CONTAINS delete
        }
        foreach (var domain in submitted.Values)
            beasContext.WorkOrderConfigVarEntries.Add(
                WorkOrderConfigVarEntryMapper.FromDomainToDb(domain));

        await beasContext.SaveChangesAsync(ct);
        return await GetByPositionAsync(docEntry, lineNumber, ct);
    }
}
