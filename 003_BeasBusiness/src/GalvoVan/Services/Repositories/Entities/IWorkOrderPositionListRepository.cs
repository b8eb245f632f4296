using BeasBusiness.Models.WorkOrder.WorkOrderPositionList;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Data layer for work-order position list-view reads (read-only).
/// Returns the combined flat surface (header + position + item + route-stage +
/// warehouse + calculation schema), one Dto per position.
/// </summary>
public interface IWorkOrderPositionListRepository {
    /// <summary>
    /// One row per position, meant for OData filtering and paging.
    /// </summary>
    IQueryable<WorkOrderPositionListDto> Get();
}
