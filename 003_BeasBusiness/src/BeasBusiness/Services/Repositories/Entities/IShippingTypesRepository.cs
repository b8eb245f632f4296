/*
 * Read-only contract exposing shipping types as a composable query.
 */
using BeasBusiness.Models.ShippingType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IShippingTypesRepository
{
    IQueryable<ShippingTypeDto> Get();
}
