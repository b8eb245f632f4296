/*
 * Loads the paged work order status grid. Separately, it fetches the lines of one sales order by
 * its id for lookups.
 */
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Services.Repositories.Views;

public interface IWoStatusRepository
{
    Task<BeasResults<WoStatusGridRowDto>> LoadWoStatusGridAsync(
        WoStatusGridQuery query,
        CancellationToken cancellationToken);

    Task<List<SalesOrderLineLookupDto>> GetSalesOrderLinesAsync(
        int salesOrderId,
        CancellationToken cancellationToken);
}
