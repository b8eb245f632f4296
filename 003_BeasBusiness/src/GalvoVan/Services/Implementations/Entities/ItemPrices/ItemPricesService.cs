/*
 * Implements the ItemPrice repository contract over a BeasDbContext that is supplied through the
 * constructor and kept in a read-only field for data access.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ItemPrice;
using BeasBusiness.Models.ItemPrice;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ItemPrices;

public class ItemPricesService : IItemPricesRepository
{
    private readonly BeasDbContext beasContext;

    public ItemPricesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
