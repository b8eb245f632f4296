/*
 * Serves contact persons as an untracked query built on the injected BeasDbContext and projected
 * to DTOs by ContactPersonMapper. Callers add filters, paging or ordering and run the query
 * themselves; nothing here writes.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.ContactPersons
{
    public class ContactPersonsService : IContactPersonsRepository
    {
        public IQueryable<global::BeasBusiness.Models.ContactPerson.ContactPersonDto> Get() => beasContext.ContactPersons.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ContactPerson.ContactPersonMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ContactPersonsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
