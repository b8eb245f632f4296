/*
 * Read contract for short variants: a composable query over all rows, and an async lookup of the
 * list for one item code.
 */
using BeasBusiness.Models.ShortVariant;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IShortVariantsRepository {
    IQueryable<ShortVariantDto> Get();
    Task<List<ShortVariantDto>> GetForItemAsync(string itemCode, CancellationToken ct = default);
}
