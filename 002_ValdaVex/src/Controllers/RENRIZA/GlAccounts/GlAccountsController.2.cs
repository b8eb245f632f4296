/*
 * Exposes a read-only HTTP endpoint that returns the GL account query from the injected repository
 * without enumerating it inside the action.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Account;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.GlAccounts
{
    [Route("api/renriza/GlAccounts")]
    [Tags(Constants.ModuleTags.GlAccounts)]
    [RequirePermission(Constants.Modules.WorkOrders, AccessLevel.Read)]
    public class GlAccountsController : BaseODataController
    {
        private readonly IGlAccountsRepository _glAccountsService;

        public GlAccountsController(IGlAccountsRepository glAccountsService)
        {
            _glAccountsService = glAccountsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<GlAccountDto>), 200)]
        public ActionResult<IQueryable<GlAccountDto>> Get()
        {
            // Ok wraps the repository query without running it, so rows are fetched when the
            // response body is written rather than inside this method.
            return Ok(_glAccountsService.Get());
        }
    }
}
