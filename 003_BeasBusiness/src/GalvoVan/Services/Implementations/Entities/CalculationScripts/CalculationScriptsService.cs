/*
 * Exposes calculation scripts for reading only. Get projects every row through the mapper into
 * untracked DTOs. GetByKeyAsync filters that same query by script id and yields null when no
 * script has that id.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.CalculationScript;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.CalculationScripts
{
    public partial class CalculationScriptsService : ICalculationScriptsRepository
    {
        public IQueryable<global::BeasBusiness.Models.CalculationScript.CalculationScriptDto> Get() => beasContext.CalculationScripts.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.CalculationScript.CalculationScriptMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public CalculationScriptsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public Task<CalculationScriptDto?> GetByKeyAsync(int scriptId)
        {
            return Get().FirstOrDefaultAsync(x => x.ScriptId == scriptId);
        }
    }
}
