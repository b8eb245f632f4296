using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.NumberingSeries
{
    /// <summary>
    /// Numbering-series repository; holds the database context and exposes no members.
    /// </summary>
    public class NumberingSeriesService : INumberingSeriesRepository
    {
        private readonly BeasDbContext beasContext;

        public NumberingSeriesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
