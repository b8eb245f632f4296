/*
 * Defines storage for saved grid views identified by a string id and listed per table id. Every
 * call carries the user code, and all calls except delete also carry a canShare flag; writes take
 * a separate GridViewWriteDto and return a GridViewDto.
 */
using BeasBusiness.Models.GridView;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IGridViewsRepository
    {
        Task<IReadOnlyList<GridViewDto>> ListForTableAsync(string tableId, string userCode, bool canShare);

        Task<GridViewDto> GetByIdAsync(string id, string userCode, bool canShare);

        Task<GridViewDto> CreateAsync(GridViewWriteDto body, string userCode, bool canShare);

        Task<GridViewDto> UpdateAsync(string id, GridViewWriteDto body, string userCode, bool canShare);

        Task DeleteAsync(string id, string userCode);
    }
}
