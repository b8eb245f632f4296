/*
 * Looks up a single tool by its code through the class's Get query, with the database context
 * supplied by the constructor.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Tool;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Sap.Data.Hana;

namespace BeasBusiness.Services.Implementations.Entities.Tools;

public partial class ToolsService: IToolsRepository
{
    private readonly BeasDbContext beasContext;

    public ToolsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<ToolDto?> GetByKeyAsync(string code)
    {
        // Yields null when no tool has that code.
        return Get().FirstOrDefaultAsync(x=> x.Code == code);
    }
}
