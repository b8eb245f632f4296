/*
 * Declares two asynchronous, cancellable reads: one fills the WoStatus grid from a query, the
 * other lists one sales order's lines.
 */
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Services.Repositories.Views;

public interface IWoStatusRepository
{
    /// <summary>
    /// Unlike the line lookup, rows come back wrapped in BeasResults, not a plain list.
    /// </summary>
    Task<BeasResults<WoStatusGridRowDto>> LoadWoStatusGridAsync(WoStatusGridQuery query, CancellationToken cancellationToken);

    Task<List<SalesOrderLineLookupDto>> GetSalesOrderLinesAsync(int salesOrderId, CancellationToken cancellationToken);
}
