/*
 * Holds the database context for batch calculation headers; the class declares nothing beyond its
 * constructor.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.BatchCalculation;

public class BatchCalculationHeadersService : IBatchCalculationHeadersRepository
{
    private readonly BeasDbContext beasContext;

    public BatchCalculationHeadersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
