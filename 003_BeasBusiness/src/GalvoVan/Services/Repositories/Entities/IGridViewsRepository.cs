/*
 * Declares grid-view storage per table. Every call carries the caller's userCode, and the write
 * calls also take canShare, so what is listed, fetched or changed depends on who asks.
 */
using BeasBusiness.Models.GridView;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for grid views (<c>sysGridView</c>).
/// </summary>
public interface IGridViewsRepository
{
    Task<IReadOnlyList<GridViewDto>> ListForTableAsync(string tableId, string userCode);

    Task<GridViewDto?> GetByIdAsync(string id, string userCode);

    /// <summary>
    /// canShare is a separate argument chosen by the caller, not a field of the GridViewWriteDto
    /// body.
    /// </summary>
    Task<GridViewDto> CreateAsync(GridViewWriteDto body, string userCode, bool canShare);

    Task<GridViewDto> UpdateAsync(string id, GridViewWriteDto body, string userCode, bool canShare);

    Task DeleteAsync(string id, string userCode);
}
