using GalvoVan.Data;
using GalvoVan.Models.CalculationScript;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.CalculationScripts
{
    public partial class CalculationScriptsService : ICalculationScriptsRepository
    {
        private readonly BriletroDbContext briletroContext;

        public CalculationScriptsService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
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
