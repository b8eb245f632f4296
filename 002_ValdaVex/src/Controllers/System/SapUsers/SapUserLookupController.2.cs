/*
 * Returns the repository's active-user lookup query, unenumerated, at api/system/Users. The class
 * has no RequirePermission attribute, unlike the other admin controllers here.
 */
using BeasBusiness.Models.SapUser;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.SapUsers
{
    /// <summary>
    /// Lookup over the active users. No permission attribute.
    /// </summary>
    [Route("api/system/Users")]
    [Tags("SapUsers")]
    public class SapUserLookupController : BaseODataController
    {
        private readonly ISapUsersRepository sapUsers;

        public SapUserLookupController(ISapUsersRepository sapUsers)
        {
            this.sapUsers = sapUsers;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<SapUserLookupDto>), 200)]
        public ActionResult<IQueryable<SapUserLookupDto>> Get()
        {
            // The query is passed through as is; no filter or projection is added in this action.
            return Ok(sapUsers.GetActiveUsersLookup());
        }
    }
}
