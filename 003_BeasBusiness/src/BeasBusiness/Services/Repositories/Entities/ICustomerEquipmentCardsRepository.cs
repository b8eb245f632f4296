/*
 * Exposes customer equipment cards only as a composable query; the contract offers no write
 * operations.
 */
using BeasBusiness.Models.CustomerEquipmentCard;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface ICustomerEquipmentCardsRepository
    {
        IQueryable<CustomerEquipmentCardDto> Get();
    }
}
