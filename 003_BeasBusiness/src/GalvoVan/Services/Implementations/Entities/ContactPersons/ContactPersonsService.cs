using GalvoVan.Data;
using GalvoVan.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace GalvoVan.Services.Implementations.Entities.ContactPersons
{
    /// <summary>
    /// Holds only the injected context; this part of the class defines no members of its own yet.
    /// </summary>
    public class ContactPersonsService : IContactPersonsRepository
    {
        private readonly BriletroDbContext briletroContext;

        public ContactPersonsService(BriletroDbContext briletroContext)
        {
            this.briletroContext = briletroContext;
        }
    }
}
