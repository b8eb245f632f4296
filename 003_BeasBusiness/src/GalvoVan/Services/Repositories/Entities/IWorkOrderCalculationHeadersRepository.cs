using BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read-only contract that exposes work order calculation headers as a composable query.
/// </summary>
public interface IWorkOrderCalculationHeadersRepository {
    IQueryable<WorkOrderCalculationHeaderDto> Get();
}
