/*
 * Implements INumberingSeriesRepository around a BeasDbContext that the constructor receives and
 * keeps in a read-only field, which serves as the class's single point of database access.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.NumberingSeries;
using BeasBusiness.Models.Files.NumberingSeries;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.NumberingSeries
{
    public class NumberingSeriesService : INumberingSeriesRepository
    {
        private readonly BeasDbContext beasContext;

        public NumberingSeriesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
