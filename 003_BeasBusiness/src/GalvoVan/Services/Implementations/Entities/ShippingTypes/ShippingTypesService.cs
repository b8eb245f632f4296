using System.Data.Common;
using GalvoVan.Data;
using GalvoVan.Models.ShippingType;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Mappings.Entities.ShippingType;
using GalvoVan.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.ShippingTypes
{
    /// <summary>
    /// Service class for Shipping Types-related operations
    /// </summary>
    public class ShippingTypesService : IShippingTypesRepository
    {
        /// <summary>
        /// Injected context, held for the service's lifetime; it is the only state this service
        /// keeps.
        /// </summary>
        private readonly BriletroDbContext briletroContext;
        public ShippingTypesService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }

    }
}
