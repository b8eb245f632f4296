/*
 * Exposes item supplier rows as an IQueryable that callers can compose further.
 */
using BeasBusiness.Models.Views.ItemSupplier;

namespace BeasBusiness.Services.Repositories.Views;

public interface IItemSuppliersRepository
{
    IQueryable<ItemSupplierDto> Get();
}
