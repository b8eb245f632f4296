using GalvoVan.Models.WorkOrder.WorkOrderCalculationSchema;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Read-only query source of work order calculation schemas.
/// </summary>
public interface IWorkOrderCalculationSchemasRepository {
    IQueryable<WorkOrderCalculationSchemaDto> Get();
}
