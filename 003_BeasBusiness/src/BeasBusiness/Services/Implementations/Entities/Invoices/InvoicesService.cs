using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Invoices
{
    /// <summary>
    /// Holds only the context so far; it exposes no members of its own.
    /// </summary>
    public class InvoicesService : IInvoicesRepository
    {
        private readonly BeasDbContext beasContext;

        public InvoicesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

    }
}
