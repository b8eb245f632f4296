/*
 * Serves cost carriers as an untracked query built on the injected BeasDbContext and projected to
 * DTOs by CostCarrierMapper. Callers compose filters and run it themselves; nothing here writes.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.CostCarriers
{
    public class CostCarriersService : ICostCarriersRepository
    {
        public IQueryable<global::BeasBusiness.Models.CostCarrier.CostCarrierDto> Get() => beasContext.CostCarriers.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.CostCarrier.CostCarrierMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public CostCarriersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
