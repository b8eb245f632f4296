/*
 * Serves customer equipment cards as an untracked query built on the injected BeasDbContext and
 * projected to DTOs by CustomerEquipmentCardMapper. Callers add filters, paging or ordering and
 * run it themselves; nothing here writes.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.CustomerEquipmentCards
{
    public class CustomerEquipmentCardsService : ICustomerEquipmentCardsRepository
    {
        public IQueryable<global::BeasBusiness.Models.CustomerEquipmentCard.CustomerEquipmentCardDto> Get() => beasContext.CustomerEquipmentCards.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.CustomerEquipmentCard.CustomerEquipmentCardMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public CustomerEquipmentCardsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
