/*
 * Implements the calculation-header repository contract and keeps the BeasDbContext given at
 * construction in a read-only field.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderCalculationHeaders;

public class WorkOrderCalculationHeadersService : IWorkOrderCalculationHeadersRepository
{
    private readonly BeasDbContext beasContext;

    public WorkOrderCalculationHeadersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
