using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Material issue for one BOM line of one work order position.
/// </summary>
public interface IWorkOrderMaterialIssueRepository {
    /// <summary>
    /// Issues raw material against a work order. Builds a <c>StockMovements</c>
    /// payload for one or more positions (Entmat path) and submits it to B1. Per
    /// position the request's <c>PosQty</c> is fixed; if <c>DistriAmount</c> is
    /// zero the request's <c>Quantity</c> is distributed across splits by planned
    /// quantity.
    /// </summary>
    Task<WorkOrderMaterialIssueResultDto> IssueAsync(
        int docEntry,
        int lineNumber,
        int bomLineId,
        WorkOrderMaterialIssueRequestDto request,
        CancellationToken ct = default);
}
