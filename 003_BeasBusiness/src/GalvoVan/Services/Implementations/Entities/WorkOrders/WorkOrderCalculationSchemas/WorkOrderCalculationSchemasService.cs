/*
 * Implements the calculation-schema repository contract and keeps the BeasDbContext passed to its
 * constructor in a read-only field.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderCalculationSchemas;

public class WorkOrderCalculationSchemasService : IWorkOrderCalculationSchemasRepository
{
    private readonly BeasDbContext beasContext;

    public WorkOrderCalculationSchemasService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
