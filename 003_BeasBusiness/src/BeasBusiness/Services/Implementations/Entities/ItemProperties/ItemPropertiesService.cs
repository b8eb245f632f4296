/*
 * Serves item properties as a no-tracking query projected to ItemPropertyDto by the mapper's
 * expression. Callers can compose further before execution, and loaded rows are never tracked for
 * saving.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ItemProperties
{
    public class ItemPropertiesService : IItemPropertiesRepository
    {
        public IQueryable<global::BeasBusiness.Models.ItemProperty.ItemPropertyDto> Get() => beasContext.ItemProperties.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ItemProperty.ItemPropertyMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ItemPropertiesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
