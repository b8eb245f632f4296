/*
 * Runs EF Core queries over the shared beasContext for time receipts of one work order operation,
 * keyed by work order, position and operation ids. Two queries count matching rows and one returns
 * a short projected list. Two static helpers compute the Monday that starts a date's week and
 * normalize codes for comparison.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.MaterialRequirementsHeader;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
   public partial class CockpitService : ICockpitRepository
   {
      private async Task<int> GetCompletedTimeReceiptsCount(CancellationToken cancellationToken, int woId, int woPositionId,
         int woOperationId)
      {
         return await beasContext.ProductionTimes
            .Where(t => t.BelnrId == woId && t.BelposId == woPositionId && t.PosId == woOperationId)
            .CountAsync(cancellationToken);
      }

      private async Task<List<WOOperationProgressionInfoResults>> GetCompletedTimeReceipts(
         CancellationToken cancellationToken, int woId, int woPositionId, int woOperationId)
      {
         // Rows are only read and projected, so AsNoTracking skips change tracking. At most three
         // rows come back, and Resource is always null.
         return await beasContext.ProductionTimes
            .AsNoTracking()
            .Where(t => t.BelnrId == woId && t.BelposId == woPositionId && t.PosId == woOperationId)
            .OrderBy(t => t.BelnrId)
            .ThenBy(t => t.BelposId)
            .ThenBy(t => t.PosId)
            .Take(3)
            .Select(t => new WOOperationProgressionInfoResults
            {
               Employee = t.DisplayName,
               StartDate = t.AnfZeit,
               QuantityMade = t.MengeGut,
               Resource = null,
            })
            .ToListAsync(cancellationToken);
      }

      private async Task<int> GetInProgressTimeReceiptsCount(CancellationToken cancellationToken, int woId, int woPositionId,
         int woOperationId)
      {
         // This table is filtered on DocEntry, LineNumber and PosId rather than the BelnrId and
         // BelposId columns used above.
         return await beasContext.WorkOrderTimeReceipts
            .Where(t => t.DocEntry == woId && t.LineNumber == woPositionId && t.PosId == woOperationId)
            .CountAsync(cancellationToken);
      }

      internal static DateTime GetStartOfWeek(DateTime d)
      {
         // Maps Sunday (0) to 6 and Wednesday (3) to 2, so every day steps back to Monday.
         int daysSinceMonday = ((int)d.DayOfWeek + 6) % 7;
         return d.Date.AddDays(-daysSinceMonday);
      }

      internal static string NormalizeCode(string code)
      {
         // A null code throws here.
         return code.Trim().ToUpperInvariant();
      }
   }
}
