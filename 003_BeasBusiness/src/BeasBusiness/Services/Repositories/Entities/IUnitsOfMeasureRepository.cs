using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.UnitOfMeasure;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Repository for Unit of Measure master data and conversion calculation.
    /// </summary>
    public interface IUnitsOfMeasureRepository
    {
        /// <summary>
        /// Returns a query rather than a list, so callers can compose filters and paging before it
        /// runs against the database.
        /// </summary>
        IQueryable<UnitOfMeasureDto> Get();

        /// <summary>
        /// Lists UoM codes used by an item.
        /// </summary>
        IQueryable<UnitOfMeasureDto> GetByItem(string itemCode);

        /// <summary>
        /// The key is the UoM code; unlike the other lookups here, this signature does not mark the
        /// result as nullable.
        /// </summary>
        Task<UnitOfMeasureDto> GetByKeyAsync(string uomCode);

        /// <summary>
        /// The current user is passed in rather than read from context, so callers must supply it
        /// for audit fields.
        /// </summary>
        Task<UnitOfMeasureDto> CreateAsync(UnitOfMeasureDto dto, string currentUser);

        /// <summary>
        /// The key comes from the route, separately from the dto, so the code to update is the one
        /// named by uomCode.
        /// </summary>
        Task<UnitOfMeasureDto> UpdateAsync(string uomCode, UnitOfMeasureDto dto, string currentUser);

        /// <summary>
        /// Converts a quantity from one UoM to another.
        /// </summary>
        Task<QtyConversionResult> QtyConversionAsync(QtyConversionRequest request);
    }
}
