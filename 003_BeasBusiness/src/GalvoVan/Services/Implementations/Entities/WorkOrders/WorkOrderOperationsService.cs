/*
 * Holds the BeasDbContext given to its constructor for work order operation data; the class body
 * declares only that field and the constructor.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.OData.UriParser;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public class WorkOrderOperationsService : IWorkOrderOperationsRepository
    {
        /// <summary>
        /// Context passed in by the caller and kept for the lifetime of the service.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public WorkOrderOperationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
