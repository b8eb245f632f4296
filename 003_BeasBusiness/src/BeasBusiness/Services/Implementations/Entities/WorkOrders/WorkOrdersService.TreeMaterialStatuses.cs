/*
 * Lists material statuses for one work order line: it reads a retro-charge flag from system setup,
 * then runs a shared query ordered by BOM line id.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.Views;
using BeasBusiness.Services.Implementations.Entities.Items;
using System.Threading.Tasks;
using System.Data;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    /// <summary>
    /// Service implementation for WorkOrders entity.
    /// </summary>
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        public async Task<List<WorkOrderTreeMaterialStatusDto>> GetTreeMaterialStatusesAsync(WorkOrderTreeMaterialStatusRequest request, CancellationToken ct = default)
        {
            // The flag is true only when the first matching setup value, once trimmed, equals "J"
            // ignoring case; if no row matches, the value is null, so the flag is false.
            var retroChargeEnabled = string.Equals((await beasContext.BeasSysSetup.AsNoTracking()
                .Where(s => s.VariableId.Trim() == RetroChargeSetupKey && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct))
                ?.Trim(), "J", StringComparison.OrdinalIgnoreCase);

            // Sorting by BomLineId gives a stable order before the query runs.
            return await BuildTreeMaterialStatusQuery(request.DocEntry, request.LineNumber, retroChargeEnabled)
                .OrderBy(s => s.BomLineId)
                .ToListAsync(ct);
        }
    }
}
