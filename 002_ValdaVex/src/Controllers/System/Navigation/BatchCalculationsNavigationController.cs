/*
 * Serves first, last, previous and next navigation over batch calculations, keyed by the integer
 * Id. The base endpoints order the repository's IQueryable numerically, so 9 comes before 10.
 */
using System.Linq.Expressions;
using ValdaVex.Controllers.System.Navigation;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation
{
    [ApiController]
    [Route("api/system/navigation/batch-calculations")]
    [Tags("Navigation")]
    public class BatchCalculationsNavigationController : BaseNavigationController<BatchCalculationDto, int>
    {
        private readonly IBatchCalculationsRepository batchCalculationsService;
        public BatchCalculationsNavigationController(IBatchCalculationsRepository batchCalculationsService)
        {
            this.batchCalculationsService = batchCalculationsService;
        }

        protected override IQueryable<BatchCalculationDto> GetQuery() => batchCalculationsService.Get();

        protected override Expression<Func<BatchCalculationDto, int>> GetKeySelector() => x => x.Id;

        /// <summary>
        /// int.Parse uses the current culture and throws for a null, empty or non-numeric key such
        /// as "abc". It throws before previous or next queries anything.
        /// </summary>
        protected override int ParseKey(string key) => int.Parse(key);
    }
}
