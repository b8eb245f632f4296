/*
 * Finds the line numbers of one work order's positions that are still open, reading positions by
 * document entry without change tracking.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        public async Task<List<int>> GetLineNumbersNotClosed(int docEntry, CancellationToken ct)
        {
            // Only LineNumber and Closed are loaded for the document; the open-line filter then
            // runs in memory, giving an empty list when no position matches or all are closed.
            return (await this.beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry)
                .Select(x => new { x.LineNumber, x.Closed })
                .ToListAsync(ct))
                .Where(p => !p.Closed)
                .Select(p => p.LineNumber)
                .ToList();
        }
    }
}
