/*
 * Exposes shipping types as a read-only query. Get maps each untracked ShippingTypes row to a DTO
 * through the mapper and returns it as an IQueryable. Callers can compose further filters before
 * the query runs, and the context comes from the constructor.
 */
using System.Data.Common;
using BeasBusiness.Data;
using BeasBusiness.Models.ShippingType;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.ShippingType;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ShippingTypes
{
    /// <summary>
    /// Service class for Shipping Types-related operations
    /// </summary>
    public class ShippingTypesService : IShippingTypesRepository
    {
        public IQueryable<global::BeasBusiness.Models.ShippingType.ShippingTypeDto> Get() => beasContext.ShippingTypes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ShippingType.ShippingTypeMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;
        public ShippingTypesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
