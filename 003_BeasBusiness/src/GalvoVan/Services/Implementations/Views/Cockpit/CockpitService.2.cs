using GalvoVan.Data;
using GalvoVan.Services.Repositories.Views;

namespace GalvoVan.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService(BriletroContext briletroContext) : ICockpitRepository
    {
        /// <summary>
        /// Every query in the partial files of this service reads through this context.
        /// </summary>
        private readonly BriletroContext briletroContext = briletroContext;
    }
}
