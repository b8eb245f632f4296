/*
 * Exposes invoices only as a composable query, with no write operations.
 */
using BeasBusiness.Models.Invoice;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IInvoicesRepository
    {
        IQueryable<InvoiceDto> Get();
    }
}
