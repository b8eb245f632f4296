using BeasBusiness.Models.Operation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation
{
    /// <summary>
    /// Navigation endpoints for operations.
    /// </summary>
    [ApiController]
    [Route("api/system/navigation/operations")]
    [Tags("Navigation")]
    public class OperationsNavigationController : BaseNavigationController<OperationDto>
    {
        private readonly IOperationsRepository operationsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationsNavigationController"/> class.
        /// </summary>
        /// <param name="operationsService">The operations repository.</param>
        public OperationsNavigationController(IOperationsRepository operationsService)
        {
            this.operationsService = operationsService;
        }

        /// <summary>
        /// Gets the base query for operations.
        /// </summary>
        /// <returns>The queryable of operations.</returns>
        protected override IQueryable<OperationDto> GetQuery()
        {
            // The query is unfiltered, so every operation row is navigable.
            return operationsService.Get();
        }

        /// <summary>
        /// Gets the key selector expression.
        /// </summary>
        /// <returns>An expression that selects the code as the key.</returns>
        protected override Expression<Func<OperationDto, string>> GetKeySelector()
        {
            // The operation code is the string key and is compared as text. Codes with digits
            // order character by character, so "OP10" precedes "OP9".
            return x => x.Code;
        }
    }
}
