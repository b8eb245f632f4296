/*
 * Offers numbering series as a read-only queryable under the Master Data tag. Unlike the other
 * controllers in this set, it declares no RequirePermission attribute and no response-type
 * metadata.
 */
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.NumberingSeries;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.NumberingSeries
{
    [Route("api/renriza/NumberingSeries")]
    [Tags("Master Data")]
    public class NumberingSeriesController : BaseODataController
    {
        private readonly INumberingSeriesRepository numberingSeriesService;

        public NumberingSeriesController(INumberingSeriesRepository numberingSeriesService)
        {
            this.numberingSeriesService = numberingSeriesService;
        }

        [HttpGet]
        public ActionResult<IQueryable<NumberingSeriesDto>> Get()
        {
            // The queryable is returned without being enumerated here.
            return Ok(numberingSeriesService.Get());
        }
    }
}
