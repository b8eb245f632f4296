using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace GalvoVan.Services.Implementations.Entities.CustomerEquipmentCards
{
    /// <summary>
    /// Holds only the injected context; this part of the class defines no members of its own yet.
    /// </summary>
    public class CustomerEquipmentCardsService : ICustomerEquipmentCardsRepository
    {
        private readonly BriletroDbContext briletroContext;

        public CustomerEquipmentCardsService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
