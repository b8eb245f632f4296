/*
 * Replaces the whole set of configuration variable entries for one owner: the work order itself
 * when lineNumber is 0, otherwise one of its positions. The owner must exist and be open. Every
 * submitted row is validated and keyed by its trimmed variable id before any stored row is loaded.
 * Stored rows are then matched against that map: matches take the submitted Entry, unmatched
 * stored rows are deleted and leftover submitted rows are inserted. One SaveChangesAsync commits
 * the changes, and the new set is read back through GetByPositionAsync.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderConfigVarEntriesService : IWorkOrderConfigVarEntriesRepository
{
    private readonly BeasDbContext beasContext;

    public WorkOrderConfigVarEntriesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<List<WorkOrderConfigVarEntryDto>> ReplaceAsync(int docEntry, int lineNumber, IReadOnlyList<WorkOrderConfigVarEntryDto> rows, CancellationToken ct = default)
    {
        // The owner exists, and is not closed.
        if (lineNumber == 0)
        {
            // Projecting to bool? makes a missing work order come back as null rather than false,
            // which is how the not-found case is told apart from an open order.
            bool? closed = await this.beasContext.WorkOrders
                .AsNoTracking()
                .Where(o => o.DocEntry == docEntry)
                .Select(o => o.Closed)
                .FirstOrDefaultAsync(ct);

            if (closed == null)
            {
                throw new KeyNotFoundException($"Work order '{docEntry}' not found.");
            }

            if (closed.Value)
            {
                throw new RenrizaOperationException("Variables cannot be changed on a closed work order.", 409);
            }
        }
        else
        {
            WorkOrderPositionDB? position = await this.beasContext.WorkOrdersPositions
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct);

            if (position == null)
            {
                throw new KeyNotFoundException($"Work order position '{docEntry}/{lineNumber}' not found.");
            }

            if (position.Closed)
            {
                throw new RenrizaOperationException("Variables cannot be changed on a closed work order position.", 409);
            }
        }

        // Validate and key the submitted set first, so a bad row (or a duplicate) fails before
        // anything is written.
        Dictionary<string, WorkOrderConfigVarEntryDomain> submitted = new(StringComparer.Ordinal);

        foreach (WorkOrderConfigVarEntryDto row in rows)
        {
            // Overwrites the caller's DTOs, so every row and any row inserted from it belongs to
            // this owner whatever keys were sent.
            row.DocEntry = docEntry;
            row.LineNumber = lineNumber;

            WorkOrderConfigVarEntryDomain domain = row.FromDtoToDomain();
            domain.Validate();

            // Keys are trimmed and compared ordinally, so "A" and "A " collide as duplicates while
            // "a" and "A" count as distinct variables.
            string variableId = domain.VariableId.Trim();

            if (!submitted.TryAdd(variableId, domain))
            {
                throw new InvalidOperationException($"Variable '{variableId}' is listed more than once.");
            }
        }

        // The stored rows: edited and dropped in place, new ones added.
        List<WorkOrderConfigVarEntryDB> stored = await this.beasContext.WorkOrderConfigVarEntries
            .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
            .ToListAsync(ct);

        foreach (WorkOrderConfigVarEntryDB current in stored)
        {
            // A matched key is removed from the map, so after this loop only variables with no
            // stored row remain to be inserted.
            if (submitted.TryGetValue(current.VariableId.Trim(), out WorkOrderConfigVarEntryDomain? desired))
            {
                current.Entry = desired.Entry;
                submitted.Remove(current.VariableId.Trim());
            }
            else
            {
                // With an empty rows list, every stored entry of the owner lands here and is
                // deleted.
                this.beasContext.WorkOrderConfigVarEntries.Remove(current);
            }
        }

        foreach (WorkOrderConfigVarEntryDomain fresh in submitted.Values)
        {
            this.beasContext.WorkOrderConfigVarEntries.Add(fresh.FromDomainToDb());
        }

        // A single save writes the updates, deletes and inserts together.
        await this.beasContext.SaveChangesAsync(ct);

        return await this.GetByPositionAsync(docEntry, lineNumber, ct);
    }
}
