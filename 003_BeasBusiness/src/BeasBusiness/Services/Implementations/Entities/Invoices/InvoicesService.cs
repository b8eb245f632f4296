/*
 * Exposes invoices as a no-tracking query projected to InvoiceDto through the mapper's expression,
 * so callers can still add filters and paging before it runs in the database.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Invoices
{
    public class InvoicesService : IInvoicesRepository
    {
        public IQueryable<global::BeasBusiness.Models.Invoice.InvoiceDto> Get() => beasContext.Invoices.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Invoice.InvoiceMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public InvoicesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
