using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace ValdaVex.Controllers.RENRIZA.GlAccounts;

/// <summary>
/// <c>/api/renriza/GlAccounts</c>. Read controller over the GL accounts; backs the
/// generic <c>GLKONTO</c> CFL.
/// </summary>
[Route("api/renriza/GlAccounts")]
[Tags("GL Accounts")]
[RequirePermissionAny(AccessLevel.Read, "work-orders", "calculation-schemas")]
public class GlAccountsController : BaseODataController
{
   private readonly IGlAccountsRepository glAccountsService;

   public GlAccountsController(IGlAccountsRepository glAccountsService)
   {
      this.glAccountsService = glAccountsService;
   }

   /// <summary>
   /// Read access is granted if the caller holds Read on either work orders or calculation schemas;
   /// neither permission alone is required.
   /// </summary>
   [HttpGet]
   [ProducesResponseType(typeof(IQueryable<GlAccountDto>), 200)]
   public ActionResult<IQueryable<GlAccountDto>> Get()
   {
      return Ok(glAccountsService.Get());
   }

   /// <summary>
   /// CFL value-help for the generic <c>GLKONTO</c> object — the WIP accounts only.
   /// </summary>
   [HttpGet("Wip")]
   [ProducesResponseType(typeof(IQueryable<GlAccountDto>), 200)]
   public ActionResult<IQueryable<GlAccountDto>> GetWip()
   {
      // Only the WIP subset is returned here; the unfiltered list stays on the plain Get.
      return Ok(glAccountsService.GetWipAccounts());
   }
}
