/*
 * Serves cost centers as an untracked query built on the injected BeasDbContext and projected to
 * DTOs by CostCenterMapper. Callers compose filters and run it themselves; nothing here writes.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.CostCenters
{
    public class CostCentersService : ICostCentersRepository
    {
        public IQueryable<global::BeasBusiness.Models.CostCenter.CostCenterDto> Get() => beasContext.CostCenters.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.CostCenter.CostCenterMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public CostCentersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
