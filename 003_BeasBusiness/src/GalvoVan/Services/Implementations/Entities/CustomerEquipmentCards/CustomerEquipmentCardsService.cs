using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.CustomerEquipmentCards
{
    /// <summary>
    /// Holds only the injected context; this part of the class defines no members of its own yet.
    /// </summary>
    public class CustomerEquipmentCardsService : ICustomerEquipmentCardsRepository
    {
        private readonly BeasDbContext beasContext;

        public CustomerEquipmentCardsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
