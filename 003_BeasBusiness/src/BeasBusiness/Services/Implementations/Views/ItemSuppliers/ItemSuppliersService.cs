/*
 * Builds one deferred query that merges default vendors, preferred vendors and catalog-number
 * partners into flat supplier rows. Each source is projected into the shared SupplierSource shape
 * so the three can be concatenated, and the result is left-joined to business partners for the
 * name. Nothing runs until the caller enumerates the returned IQueryable.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Views.ItemSupplier;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.ItemSuppliers
{
    public class ItemSuppliersService : IItemSuppliersRepository
    {
        /// <summary>
        /// These values tag each row with its source, and IsDefault is derived by comparing against
        /// KindDefault.
        /// </summary>
        internal const string KindPreferred = "Preferred";
        internal const string KindCatalog = "Catalog";
        internal const string KindDefault = "Default";

        private readonly BeasDbContext beasContext;

        public ItemSuppliersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Every supplier of every item: the item's default vendor (OITM.CardCode), its preferred vendors
        /// (ITM2) and its business partner catalog numbers (OSCN), each with the partner's name.
        /// </summary>
        public IQueryable<ItemSupplierDto> Get()
        {
            // Items without a default vendor are filtered out here, which is what lets CardCode
            // below use the null-forgiving operator.
            var defaults = beasContext.Items.AsNoTracking().Where(i => i.PreferredVendor != null && i.PreferredVendor != "")
                .Select(i => new SupplierSource { ItemCode = i.ItemCode, CardCode = i.PreferredVendor!, Kind = KindDefault, CatalogNumber = "", CatalogDescription = null });
            var preferred = beasContext.ItemPreferredVendors.AsNoTracking()
                .Select(p => new SupplierSource { ItemCode = p.ItemCode, CardCode = p.VendorCode, Kind = KindPreferred, CatalogNumber = "", CatalogDescription = null });
            var catalog = beasContext.BpCatalogNumbers.AsNoTracking()
                .Select(c => new SupplierSource { ItemCode = c.ItemCode, CardCode = c.CardCode, Kind = KindCatalog, CatalogNumber = c.Substitute, CatalogDescription = c.Description });

            // Concat keeps duplicates, so a vendor that is both default and preferred for one item
            // yields two rows with different Kind values.
            return from source in defaults.Concat(preferred).Concat(catalog)
                   join partner in beasContext.BusinessPartners.AsNoTracking() on source.CardCode equals partner.CardCode into partners
                   from partner in partners.DefaultIfEmpty()
                   select new ItemSupplierDto
                   {
                       ItemCode = source.ItemCode,
                       CardCode = source.CardCode,
                       CardName = partner != null ? partner.CardName : null,
                       Kind = source.Kind,
                       CatalogNumber = source.CatalogNumber,
                       CatalogDescription = source.CatalogDescription,
                       IsDefault = source.Kind == KindDefault
                   };
        }

        /// <summary>
        /// Every projection sets all members, including placeholder catalog fields, so the three
        /// queries line up for the concatenation.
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
