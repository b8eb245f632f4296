/*
 * Reports whether quality-control orders matching a batch, item and document number exist, whether
 * any of them have the requested item code (case-insensitive), and whether any of those are still
 * open.
 */
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Services;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation
{
    public partial class QcOrderCreationService : IQcOrderCreationRepository
    {
        private async Task<ExistingOrders> CheckIfOrderExistsByChargeIdItemCodeAndDocNumberAsync(string chargeId, string itemCode, int documentNumber, string orderPerBatch)
        {
            // Null ClosedFlag becomes "" so IsClosed never receives null, and Distinct reduces the
            // result to unique flag and item pairs.
            var firstResult = await MatchingOrders(chargeId, itemCode, documentNumber, orderPerBatch)
                .Select(x => new { ClosedFlag = x.ClosedFlag ?? "", x.ItemCode })
                .Distinct()
                .ToListAsync();

            // Runs in memory after the query, so "ab1" matches "AB1".
            var secondResult = firstResult
                .Where(x => string.Equals(x.ItemCode, itemCode, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // Two matches with other item codes give (true, false, false).
            return new ExistingOrders(firstResult.Count > 0, secondResult.Count > 0, secondResult.Any(m => !QcOrderFlags.IsClosed(m.ClosedFlag)));
        }
    }
}
