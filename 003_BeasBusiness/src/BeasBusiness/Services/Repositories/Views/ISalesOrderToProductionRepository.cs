/*
 * Fetches one page of sales orders for several item codes and a card code, optionally narrowed by
 * warehouse and date range.
 */
using BeasBusiness.Models.SalesOrderToProduction;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Views
{
    public interface ISalesOrderToProductionRepository
    {
        /// <summary>
        /// Top and skip set the page, so top 50 with skip 100 asks for rows 101–150; sorting is
        /// optional.
        /// </summary>
        Task<SalesOrderToProductionResponseDto> GetOrders(
            string[] itemCodes,
            string cardCode,
            string? warehouse,
            DateTime? dateFrom,
            DateTime? dateTo,
            int top,
            int skip,
            string? sortBy,
            string? sortDirection,
            CancellationToken ct);
    }
}
