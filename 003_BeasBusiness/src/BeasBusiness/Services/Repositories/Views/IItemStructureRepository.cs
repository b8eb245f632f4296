/*
 * Reads an item structure downward from an item code, or upward to where a material is used; both
 * calls are cancellable.
 */
using BeasBusiness.Models.ItemStructure;
using System.Threading;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Views
{
    public interface IItemStructureRepository
    {
        Task<ItemStructureResultDto> GetItemStructureAsync(string itemCode, CancellationToken ct);
        Task<ItemStructureResultDto> GetWhereUsedAsync(string materialCode, CancellationToken ct);
    }
}
