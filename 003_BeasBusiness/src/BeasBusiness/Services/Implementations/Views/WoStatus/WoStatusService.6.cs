/*
 * Looks up the lines of one sales order, found by its document number rather than its internal
 * entry key, and returns them as read-only lookup rows sorted by line number.
 */
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using BeasContexts;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoStatus;

public partial class WoStatusService : IWoStatusRepository
{
    /// <summary>
    /// If no order has this number, the result is an empty list. If several orders share it, their
    /// lines come back together in one list.
    /// </summary>
    public async Task<List<SalesOrderLineLookupDto>> GetSalesOrderLinesAsync(int soNumber, CancellationToken cancellationToken = default)
    {
        // Lines are joined to their order header on DocEntry so that the filter can test the
        // header's DocNum. ItemName is taken from Dscription.
        return await _beasContext.SalesOrderLines
            .AsNoTracking()
            .Join(_beasContext.SalesOrders.AsNoTracking(),
                line => line.DocEntry,
                so => so.DocEntry,
                (line, so) => new { line, so })
            .Where(x => x.so.DocNum == soNumber)
            .OrderBy(x => x.line.LineNum)
            .Select(x => new SalesOrderLineLookupDto
            {
                LineNum = x.line.LineNum,
                ItemCode = x.line.ItemCode,
                ItemName = x.line.Dscription,
                Quantity = x.line.Quantity
            })
            .ToListAsync(cancellationToken);
    }
}
