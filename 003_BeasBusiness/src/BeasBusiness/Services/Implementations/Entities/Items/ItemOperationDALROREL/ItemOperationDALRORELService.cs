using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemOperationDALROREL
{
    /// <summary>
    /// Holds the context for operation data; it exposes no members of its own yet.
    /// </summary>
    public class ItemOperationDALRORELService: IItemOperationDALRORELRepository
    {
        private readonly BeasDbContext beasContext;

        public ItemOperationDALRORELService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
