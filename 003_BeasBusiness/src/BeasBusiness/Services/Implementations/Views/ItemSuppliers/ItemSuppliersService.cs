using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.ItemSuppliers
{
    public class ItemSuppliersService : IItemSuppliersRepository
    {
        /// <summary>
        /// Kind values stored in SupplierSource.Kind, kept internal so only this assembly compares
        /// against them.
        /// </summary>
        internal const string KindPreferred = "Preferred";
        internal const string KindCatalog = "Catalog";
        internal const string KindDefault = "Default";

        private readonly BeasDbContext beasContext;

        /// <summary>
        /// The context comes from the caller, which owns its lifetime.
        /// </summary>
        public ItemSuppliersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// One supplier link for one item; Kind holds one of the three Kind constants, and only
        /// CatalogDescription may be left null.
        /// </summary>
        internal sealed class SupplierSource
        {
            public required string ItemCode { get; init; }
            public required string CardCode { get; init; }
            public required string Kind { get; init; }
            public required string CatalogNumber { get; init; }
            public string? CatalogDescription { get; init; }
        }
    }
}
