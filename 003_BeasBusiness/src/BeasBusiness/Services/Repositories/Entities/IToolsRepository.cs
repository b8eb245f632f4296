/*
 * CRUD contract for tools keyed by code, plus GetUsageAsync, which lists the usage entries of one
 * tool.
 */
using BeasBusiness.Models.Tool;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IToolsRepository
{
    IQueryable<ToolDto> Get();
    Task<ToolDto?> GetByKeyAsync(string code);
    Task<ToolDto> CreateAsync(ToolDto dto, string currentUser);
    Task<ToolDto> UpdateAsync(string code, ToolDto dto, string currentUser);
    Task DeleteAsync(string code);
    Task<List<ToolUsageEntryDto>> GetUsageAsync(string code);
}
