/*
 * Serves BEAS journal entries under api/renriza/BeasJournals with read permission on
 * transaction-details, offering a collection query, a lookup by integer DocEntry and that entry's
 * price history. Both keyed actions follow the same path: they await the repository and turn a
 * null result into RENRIZANotFound naming BeasJournal and DocEntry. Otherwise they return a
 * JsonResult built with RenrizaJsonOptions.PascalCase.
 */
using ValdaVex.Others.Shared;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.BeasJournal;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.AspNetCore.Http;
using System.Diagnostics.CodeAnalysis;

namespace ValdaVex.Controllers.RENRIZA.BeasJournals;

/// <summary>
/// Beas交易日志
/// </summary>
[Route("api/renriza/BeasJournals")]
[Tags("Beas Journals")]
[RequirePermission("transaction-details", AccessLevel.Read)]
public class BeasJournalsController : BaseODataController
{
    private readonly IBeasJournalsRepository beasJournalsService;

    /// <summary>
    /// 初始化Beas交易日志控制器
    /// </summary>
    public BeasJournalsController(IBeasJournalsRepository beasJournalsService)
    {
        this.beasJournalsService = beasJournalsService;
    }

    /// <summary>
    /// 获取所有Beas交易日志
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BeasJournalDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<BeasJournalDto>> Get()
    {
        // The repository query is passed to Ok as is, with no filtering here.
        return Ok(beasJournalsService.Get());
    }

    /// <summary>
    /// 根据DocEntry获取Beas交易日志
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(BeasJournalDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Get([FromRoute] int key)
    {
        var beasJournal = await beasJournalsService.GetByKeyAsync(key);
        if (beasJournal == null)
        {
            // For GET api/renriza/BeasJournals/42 with no matching row, this passes ("DocEntry",
            // 42) as the key pair.
            return RENRIZANotFound("BeasJournal", ("DocEntry", key));
        }

        // JsonResult serializes with the given options rather than through content negotiation, so
        // this body always uses the PascalCase settings whatever the Accept header says.
        return new JsonResult(beasJournal, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// 获取Beas交易日志价格历史
    /// </summary>
    [HttpGet("{key}/price-history")]
    [ProducesResponseType(typeof(BeasJournalPriceHistoryDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetPriceHistory([FromRoute] int key)
    {
        var priceHistory = await beasJournalsService.GetPriceHistoryAsync(key);
        if (priceHistory == null)
        {
            // A null history gets the same BeasJournal/DocEntry reply as a missing journal, so the
            // two cases look alike to the client.
            return RENRIZANotFound("BeasJournal", ("DocEntry", key));
        }

        return new JsonResult(priceHistory, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
    }
}
