using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Read-only contract that exposes work order calculation schemas as a composable query.
/// </summary>
public interface IWorkOrderCalculationSchemasRepository {
    IQueryable<WorkOrderCalculationSchemaDto> Get();
}
