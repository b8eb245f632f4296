/*
 * Exposes shipping types only as a composable, read-only query.
 */
using BeasBusiness.Models.ShippingType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IShippingTypesRepository
{
    IQueryable<ShippingTypeDto> Get();
}
