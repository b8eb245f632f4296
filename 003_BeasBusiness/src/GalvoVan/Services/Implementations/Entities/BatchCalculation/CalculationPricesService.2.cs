/*
 * Holds the database context for calculation prices; the class declares nothing beyond its
 * constructor.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.BatchCalculation;

public class CalculationPricesService : ICalculationPricesRepository
{
    private readonly BeasDbContext beasContext;

    public CalculationPricesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
