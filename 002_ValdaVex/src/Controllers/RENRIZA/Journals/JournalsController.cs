using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Journals;

/// <summary>
/// Controller for accessing journals
/// </summary>
[Route("api/renriza/Journals")]
[Tags("Journals")]
public class JournalsController : BaseODataController
{
    private readonly IJournalsRepository journalsService;

    public JournalsController(IJournalsRepository journalsService)
    {
        this.journalsService = journalsService;
    }

    /// <summary>
    /// Journal details
    /// </summary>
    /// <response code="200">A successful query returns a journal line.</response>
    /// <response code="404">Error occurs when a journal with the specified key is not found.</response>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(BeasBusiness.Models.Journal.JournalDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Get([FromRoute] int key)
    {
        // key is the journal's DocEntry, as the not-found message reports.
        var result = await journalsService.GetByKeyAsync(key);
        if (result == null)
            return RENRIZANotFound("BEAS_JOURNAL", key);

        // Serialised with PascalCase options, so property names keep their casing instead of the
        // default camelCase.
        return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
}
