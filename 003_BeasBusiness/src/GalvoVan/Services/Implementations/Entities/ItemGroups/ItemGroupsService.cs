/*
 * Implements the ItemGroup repository contract over a BeasDbContext that is supplied through the
 * constructor and kept in a read-only field for data access.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ItemGroup;
using BeasBusiness.Models.ItemGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ItemGroups;

public class ItemGroupsService : IItemGroupsRepository
{
    private readonly BeasDbContext beasContext;

    public ItemGroupsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
