/*
 * Exposes invoices through one read-only GET endpoint that passes the repository's query result
 * straight into an OK response. Access is governed by the class-level permission attribute for
 * "invoices" at View level.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Invoice;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Invoices;

[Route("api/renriza/Invoices")]
[Tags("Invoices")]
[RequirePermission("invoices", AccessLevel.View)]
public class InvoicesController : BaseODataController
{
  #region fields

  /// <summary>
  /// Injected through the constructor and the only data source the controller uses.
  /// </summary>
  private readonly IInvoicesRepository invoicesRepository;

  #endregion

  #region constructors

  /// <summary>
  /// create new instance
  /// </summary>
  public InvoicesController(IInvoicesRepository invoicesRepository)
  {
    this.invoicesRepository = invoicesRepository;
  }

  #endregion constructors

  #region public functions

  /// <summary>
  /// Get
  /// </summary>
  /// <returns>Alle beschikbare invoices</returns>
  [HttpGet]
  [ProducesResponseType(typeof(IQueryable<InvoiceDto>), StatusCodes.Status200OK)]
  public ActionResult<IQueryable<InvoiceDto>> Get()
  {
    // The repository result is wrapped unchanged, so no filtering or paging happens here.
    return Ok(invoicesRepository.Get());
  }

  #endregion public functions
}
