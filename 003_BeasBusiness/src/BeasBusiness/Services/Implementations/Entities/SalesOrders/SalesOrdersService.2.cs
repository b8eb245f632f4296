/*
 * Looks up one sales order DTO by DocEntry by filtering the query that Get() returns, using the
 * injected EF Core context.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.SalesOrders
{
    public partial class SalesOrdersService: ISalesOrdersRepository
    {
        private readonly BeasDbContext beasContext;


        public SalesOrdersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Returns null when no order has this entry.
        /// </summary>
        public Task<SalesOrderDto?> GetByKeyAsync(int docEntry) =>
            Get().FirstOrDefaultAsync(x => x.DocEntry == docEntry);

    }
}
