using Microsoft.EntityFrameworkCore;
using System.Data.Common;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.TimeOperators
{
    /// <summary>
    /// Service class for TimeOperators-related operations
    /// </summary>
    public class TimeOperatorsService : ITimeOperatorsRepository
    {
        public IQueryable<global::BeasBusiness.Models.TimeOperator.TimeOperatorDto> Get() => beasContext.TimeOperators.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.TimeOperator.TimeOperatorMapper.FromDbToDto);
        /// <summary>
        /// The context is injected per instance and is the service's only state; every query goes
        /// through it.
        /// </summary>
        private readonly BeasDbContext beasContext;
        public TimeOperatorsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
