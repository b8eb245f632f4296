/*
 * Reads time-receipt data for one work order operation, identified by work order, position and
 * operation IDs, from two sources: completed receipts in ProductionTimes and in-progress receipts
 * in WorkOrderTimeReceipts. Each source has a count method and a method that returns up to three
 * rows as WOOperationProgressionInfoResults, so callers can show a short sample next to the full
 * total. Two small static helpers give the Monday-based start of a week and a normalized code
 * string.
 */
using BeasBusiness.Data;
using BeasBusiness.Models;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.Warehouse.Stock;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Implementations.Business.MaterialRequirementsHeader;
using BeasBusiness.Services.Implementations.Business.Warehouse;
using BeasBusiness.Services.Implementations.Business.WorkOrder.WorkOrderOperation;
using BeasBusiness.Services.Implementations.Business.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Views;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService : ICockpitRepository
    {
        /// <summary>
        /// Shifts DayOfWeek so that Monday is 0 and Sunday is 6, then steps back that many days
        /// from midnight. Sunday: (0+6)%7 = 6, so six days back to Monday. Wednesday: (3+6)%7 = 2,
        /// so two days back.
        /// </summary>
        private static DateTime StartOfWeek(DateTime d) { int dow = ((int)d.DayOfWeek + 6) % 7; return d.Date.AddDays(-dow); }
        /// <summary>
        /// Trims and upper-cases with the invariant culture, so " ab " and "AB" compare equal; a
        /// null code throws.
        /// </summary>
        private static string NormalizeCode(string code) => code.Trim().ToUpperInvariant();

        /// <summary>
        /// Counts completed receipts in the database, so no rows are loaded.
        /// </summary>
        private async Task<int> GetCompletedTimeReceiptsCount(CancellationToken cancellationToken, int woId, int woPositionId, int woOperationId)
        {
            return await beasContext.ProductionTimes
                .Where(t => t.BelnrId == woId && t.BelposId == woPositionId && t.PosId == woOperationId).CountAsync(cancellationToken);
        }

        private async Task<List<WOOperationProgressionInfoResults>> GetCompletedTimeReceipts(CancellationToken cancellationToken, int woId, int woPositionId, int woOperationId)
        {
            // Take(3) keeps at most three rows. The projection sets Resource to null because this
            // source supplies no resource text.
            return await beasContext.ProductionTimes.AsNoTracking()
                .Where(t => t.BelnrId == woId && t.BelposId == woPositionId && t.PosId == woOperationId)
                .OrderBy(t => t.BelnrId).ThenBy(t => t.BelposId).ThenBy(t => t.PosId).Take(3)
                .Select(t => new WOOperationProgressionInfoResults
                {
                    Employee = t.DisplayName,
                    StartDate = t.AnfZeit,
                    QuantityMade = t.MengeGut,
                    Resource = null
                }).ToListAsync(cancellationToken);
        }
        private async Task<int> GetInProgressTimeReceiptsCount(CancellationToken cancellationToken, int woId, int woPositionId, int woOperationId)
        {
            // Same match as the in-progress list below, so the count and the sample cover the same
            // rows.
            return await beasContext.WorkOrderTimeReceipts.Where(t => t.DocEntry == woId && t.LineNumber == woPositionId && t.PosId == woOperationId).CountAsync(cancellationToken);
        }

        private async Task<List<WOOperationProgressionInfoResults>> GetInProgressTimeReceipts(CancellationToken cancellationToken, int woId, int woPositionId, int woOperationId)
        {
            // Unlike completed receipts, these rows fill Resource from ResourceDescription.
            return await beasContext.WorkOrderTimeReceipts.AsNoTracking()
                .Where(t => t.DocEntry == woId && t.LineNumber == woPositionId && t.PosId == woOperationId)
                .OrderBy(t => t.DocEntry).ThenBy(t => t.LineNumber).ThenBy(t => t.PosId).Take(3)
                .Select(t => new WOOperationProgressionInfoResults
                {
                    Employee = t.DisplayName,
                    StartDate = t.StartDate,
                    QuantityMade = t.QuantityMade,
                    Resource = t.ResourceDescription,

                }).ToListAsync(cancellationToken);
        }
    }
}
