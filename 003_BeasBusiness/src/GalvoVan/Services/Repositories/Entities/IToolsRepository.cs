/*
 * Read contract for tools: a composable query, and a lookup by string code.
 */
using BeasBusiness.Models.Tool;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IToolsRepository {
    IQueryable<ToolDto> Get();
    Task<ToolDto> GetByKeyAsync(string code);
}
