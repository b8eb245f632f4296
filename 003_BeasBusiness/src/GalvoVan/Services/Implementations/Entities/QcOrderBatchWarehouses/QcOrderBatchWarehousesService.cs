/*
 * Implements IQcOrderBatchWarehousesRepository over a BeasDbContext received through the
 * constructor and kept in a read-only field; the class declares no operations of its own.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcOrderBatchWarehouses;
using BeasBusiness.Models.QcOrderBatchWarehouses;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderBatchWarehouses
{
    public class QcOrderBatchWarehousesService : IQcOrderBatchWarehousesRepository
    {
        private readonly BeasDbContext beasContext;

        public QcOrderBatchWarehousesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
