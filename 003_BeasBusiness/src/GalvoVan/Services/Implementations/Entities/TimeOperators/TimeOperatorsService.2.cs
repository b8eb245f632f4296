/*
 * Implements the time operator repository interface and keeps the database context passed to its
 * constructor; no shown member reads that context yet.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.TimeOperators
{
    public class TimeOperatorsService : Repositories.Entities.ITimeOperatorsRepository
    {
        private readonly BeasDbContext beasContext;

        public TimeOperatorsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
