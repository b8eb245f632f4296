using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.Entities;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Data.SqlClient;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderBatchWarehouses
{
    /// <summary>
    /// Implements IQcOrderBatchWarehousesRepository; every operation goes through the BeasDbContext
    /// given at construction, so its lifetime and change tracking follow whoever creates this
    /// service.
    /// </summary>
    public class QcOrderBatchWarehousesService : IQcOrderBatchWarehousesRepository
    {
        /// <summary>
        /// Held, not owned: this class never disposes the context.
        /// </summary>
        private readonly BeasDbContext beasContext;
        /// <summary>
        /// No null check, so a null context only fails on first use.
        /// </summary>
        public QcOrderBatchWarehousesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
