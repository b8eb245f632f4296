using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.ContactPersons
{
    /// <summary>
    /// Holds only the injected context; this part of the class defines no members of its own yet.
    /// </summary>
    public class ContactPersonsService : IContactPersonsRepository
    {
        private readonly BeasDbContext beasContext;

        public ContactPersonsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
