/*
 * Exposes numbering series rows as an untracked, still composable query of DTOs; Locked and
 * IsManual become true only when the stored value is exactly "Y", so null or any other value reads
 * as false.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.NumberingSeries
{
    public class NumberingSeriesService : INumberingSeriesRepository
    {
        public IQueryable<global::BeasBusiness.Models.NumberingSeries.NumberingSeriesDto> Get() => beasContext.NumberingSeries.AsNoTracking().Select(s => new global::BeasBusiness.Models.NumberingSeries.NumberingSeriesDto { Series = s.Series, SeriesName = s.SeriesName, ObjectCode = s.ObjectCode, Locked = s.Locked == "Y", IsManual = s.IsManual == "Y" });
        private readonly BeasDbContext beasContext;

        public NumberingSeriesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
