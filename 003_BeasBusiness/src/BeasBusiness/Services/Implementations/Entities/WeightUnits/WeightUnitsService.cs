using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Data;

namespace BeasBusiness.Services.Implementations.Entities.WeightUnits
{
    /// <summary>
    /// Holds only the database context and has no members of its own yet.
    /// </summary>
    public class WeightUnitsService(BeasDbContext beasContext) : IWeightUnitsRepository
    {
        private readonly BeasDbContext beasContext = beasContext;
    }
}
