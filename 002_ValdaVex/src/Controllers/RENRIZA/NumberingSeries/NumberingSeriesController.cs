/*
 * Serves numbering series as one GET that wraps the queryable from the repository in a 200
 * response. No RequirePermission attribute appears on this controller or on its action.
 */
using BeasBusiness.Models.NumberingSeries;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace ValdaVex.Controllers.RENRIZA.NumberingSeries
{
  /// <summary>
  /// Numbering Series Controller
  /// </summary>
  [Route("api/renriza/NumberingSeries")]
  [Microsoft.AspNetCore.Http.Tags("Master Data")]
  public class NumberingSeriesController : BaseODataController
  {
    private readonly INumberingSeriesRepository numberingSeriesService;

    /// <summary>
    /// Constructor
    /// </summary>
    public NumberingSeriesController(INumberingSeriesRepository numberingSeriesService)
    {
      this.numberingSeriesService = numberingSeriesService;
    }
    
    /// <summary>
    /// Get all numbering series
    /// </summary>
    [HttpGet]
    public ActionResult<IQueryable<NumberingSeriesDto>> Get()
    {
      // The repository's queryable is returned unenumerated and unfiltered.
      return Ok(numberingSeriesService.Get());
    }
  }
}
