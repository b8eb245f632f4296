using BeasBusiness.Data;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.SalesOrders;

public partial class SalesOrdersService : ISalesOrdersRepository
{
    private readonly BeasDbContext beasContext;

    public SalesOrdersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Filters the shared Get() projection by document entry; returns null when no sales order
    /// matches.
    /// </summary>
    public Task<SalesOrderDto?> GetByKeyAsync(int docEntry) =>
        Get().FirstOrDefaultAsync(x => x.DocEntry == docEntry);
}
