using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation
{
    /// <summary>
    /// Navigation endpoints for operation types.
    /// </summary>
    [ApiController]
    [Route("api/system/navigation/operation-types")]
    [Tags("Navigation")]
    public class OperationTypesNavigationController : BaseNavigationController<OperationTypeDto>
    {
        private readonly IOperationTypesRepository operationTypesService;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationTypesNavigationController"/> class.
        /// </summary>
        /// <param name="operationTypesService">The operation types repository.</param>
        public OperationTypesNavigationController(IOperationTypesRepository operationTypesService)
        {
            this.operationTypesService = operationTypesService;
        }

        /// <summary>
        /// Gets the base query for operation types.
        /// </summary>
        /// <returns>The queryable of operation types.</returns>
        protected override IQueryable<OperationTypeDto> GetQuery()
        {
            // No filter applies, so all operation type rows are reached by first, last, previous
            // and next.
            return operationTypesService.Get();
        }

        /// <summary>
        /// Gets the key selector expression.
        /// </summary>
        /// <returns>An expression that selects the code as the key.</returns>
        protected override Expression<Func<OperationTypeDto, string>> GetKeySelector()
        {
            // The operation type code is the string key. Text comparison decides order, so "T10"
            // sorts ahead of "T2".
            return x => x.Code;
        }
    }
}
