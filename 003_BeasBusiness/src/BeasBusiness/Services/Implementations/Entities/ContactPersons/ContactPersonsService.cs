/*
 * Implements IContactPersonsRepository with no members, taking a BeasDbContext through its
 * constructor.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.ContactPersons;

public class ContactPersonsService(BeasDbContext beasContext) : IContactPersonsRepository;
