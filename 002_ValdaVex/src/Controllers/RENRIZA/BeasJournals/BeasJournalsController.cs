/*
 * Serves journal entries read-only, for callers with read access on transaction-details: a
 * queryable list, one entry by integer key, and a price history for one key. The two keyed actions
 * follow the same steps. They await the repository, turn a null result into the RENRIZA not-found
 * response tagged BEAS_JOURNAL, and otherwise write the result as a JsonResult with the PascalCase
 * options.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BeasJournals;

/// <summary>BEAS_JOURNAL kayitlari.</summary>
[Route("api/renriza/BeasJournals")]
[Microsoft.AspNetCore.Http.Tags("Beas Journals")]
[RequirePermission("transaction-details", AccessLevel.Read)]
public class BeasJournalsController(IBeasJournalsRepository beasJournalsService) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BeasJournalDto>), 200)]
    public ActionResult<IQueryable<BeasJournalDto>> Get() => Ok(beasJournalsService.Get());

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(BeasJournalDto), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Get([FromRoute] int key)
    {
        var result = await beasJournalsService.GetByKeyAsync(key);
        if (result == null) return RENRIZANotFound("BEAS_JOURNAL", key);
        // Writing through JsonResult with RenrizaJsonOptions.PascalCase bypasses the default
        // output formatting that the list action gets through Ok.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Satir bazli fiyat gecmisi.</summary>
    [HttpGet("{key}/price-history")]
    [ProducesResponseType(typeof(BeasJournalPriceHistoryDto), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetPriceHistory([FromRoute] int key)
    {
        var result = await beasJournalsService.GetPriceHistoryAsync(key);
        if (result == null) return RENRIZANotFound("BEAS_JOURNAL", key);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
