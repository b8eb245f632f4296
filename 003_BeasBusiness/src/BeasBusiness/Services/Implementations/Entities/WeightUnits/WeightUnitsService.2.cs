/*
 * Implements the weight units repository contract. The constructor stores the injected database
 * context, and this class body declares no other members.
 */
using BeasBusiness.Data;
using BeasBusiness.Others.WeightUnits;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WeightUnits
{
    public class WeightUnitsService : IWeightUnitsRepository
    {
        private readonly BeasDbContext beasContext;

        public WeightUnitsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
