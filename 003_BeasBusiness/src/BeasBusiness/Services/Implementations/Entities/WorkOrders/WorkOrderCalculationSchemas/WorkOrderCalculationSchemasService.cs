using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderCalculationSchemas;

/// <summary>
/// Holds the database context and declares no members of its own.
/// </summary>
public class WorkOrderCalculationSchemasService : IWorkOrderCalculationSchemasRepository
{
    private readonly BeasDbContext beasContext;

    public WorkOrderCalculationSchemasService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
