/*
 * Implements the ItemAlternative repository contract over a BeasDbContext that is supplied through
 * the constructor and kept in a read-only field for data access.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ItemAlternative;
using BeasBusiness.Models.ItemAlternative;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ItemAlternatives;

public class ItemAlternativesService : IItemAlternativesRepository
{
    private readonly BeasDbContext beasContext;

    public ItemAlternativesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
