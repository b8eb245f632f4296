/*
 * Reads sales orders only: Get projects them without tracking, and GetByKeyAsync filters that same
 * projection by DocEntry, so the lookup runs in the database and yields null when nothing matches.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.SalesOrders;

public partial class SalesOrdersService : ISalesOrdersRepository
{
    public IQueryable<global::BeasBusiness.Models.SalesOrder.SalesOrderDto> Get() => beasContext.SalesOrders.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.SalesOrder.SalesOrderMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public SalesOrdersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<SalesOrderDto?> GetByKeyAsync(int docEntry) =>
        Get().FirstOrDefaultAsync(x => x.DocEntry == docEntry);
}
