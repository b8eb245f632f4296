/*
 * Serves first, last, previous and next navigation over QC order batches, keyed by the integer
 * AbsEntry. The repository's IQueryable is queried by the base endpoints, and ParseKey strictly
 * validates incoming keys.
 */
using System.Globalization;
using System.Linq.Expressions;
using ValdaVex.Controllers.System.Navigation;
using BeasBusiness.Models.QcOrder.QcOrderBatchOption;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation
{
    [ApiController]
    [Route("api/system/navigation/batches")]
    [Tags("Navigation")]
    public class BatchesNavigationController : BaseNavigationController<QcOrderBatchDto, int>
    {
        private readonly IBatchesRepository batchesService;

        public BatchesNavigationController(IBatchesRepository batchesService)
        {
            this.batchesService = batchesService;
        }

        protected override IQueryable<QcOrderBatchDto> GetQuery() => batchesService.Get();

        protected override Expression<Func<QcOrderBatchDto, int>> GetKeySelector() => x => x.AbsEntry;

        protected override int ParseKey(string key)
        {
            // NumberStyles.None accepts digits only, so "-5", "+3" and " 12" are rejected. Parsing
            // with the invariant culture makes the result independent of the server's locale.
            if (!int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var absEntry))
            {
                // A null or rejected key ends the request here, before any query runs.
                throw new ArgumentException($"Batch navigation key '{key}' is not an AbsEntry.");
            }

            return absEntry;
        }
    }
}
