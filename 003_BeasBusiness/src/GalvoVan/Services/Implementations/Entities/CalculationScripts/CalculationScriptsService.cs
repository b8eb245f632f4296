using BeasBusiness.Data;
using BeasBusiness.Models.CalculationScript;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.CalculationScripts
{
    public partial class CalculationScriptsService : ICalculationScriptsRepository
    {
        private readonly BeasDbContext beasContext;

        public CalculationScriptsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Returns null when no script has this id.
        /// </summary>
        public Task<CalculationScriptDto?> GetByKeyAsync(int scriptId)
        {
            return Get().FirstOrDefaultAsync(x => x.ScriptId == scriptId);
        }
    }
}
