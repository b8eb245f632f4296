/*
 * Exposes SAP user groups read-only, and every action needs view permission on admin.groups. Get
 * hands out the repository's GetGroups query without enumerating it. GetById filters that same
 * query by GroupId and returns one group as PascalCase JSON, or a not-found result naming the
 * GroupId it looked for.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Services.Repositories.System;
using ValdaVex.Others.Shared;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.System.SapUsers
{
    /// <summary>
    /// SAP denormalized user groups (maintained by SAP B1 users — not ValdaVex).
    /// Admin UI only — source: [BEAS_MSSQL].[dbo].[BEAS_USERS_GROUPS].
    /// </summary>
    [Route("api/system/SapUserGroups")]
    [Tags("SapUserGroups")]
    [RequirePermission("admin.groups", AccessLevel.View)]
    public class SapUserGroupsController : BaseODataController
    {
        private readonly ISapUsersRepository sapUsers;

        public SapUserGroupsController(ISapUsersRepository sapUsers)
        {
            this.sapUsers = sapUsers;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<SapUserGroupDto>), 200)]
        public ActionResult<IQueryable<SapUserGroupDto>> Get()
        {
            // No rows are read here; the query object is returned as is, and it is enumerated only
            // later when the response is produced.
            return Ok(sapUsers.GetGroups());
        }

        /// <summary>
        /// Returns one group by its SAP GroupId. FirstOrDefaultAsync is used rather
        /// than SingleOrDefaultAsync to stay safe against potential duplicates.
        /// </summary>
        [HttpGet("{groupId:int}")]
        [ProducesResponseType(typeof(SapUserGroupDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<SapUserGroupDto>> GetById([FromRoute] short groupId, CancellationToken ct)
        {
            // The GroupId filter is composed onto the GetGroups query, so the lookup runs against
            // the same source as Get.
            var entity = await sapUsers.GetGroups()
                .FirstOrDefaultAsync(g => g.GroupId == groupId, ct);

            if (entity == null)
                return RENRIZANotFound("SapUserGroup", ("GroupId", groupId));

            // Unlike Get, the found group is written through JsonResult with the PascalCase
            // options instead of Ok.
            return new JsonResult(entity, RenrizaJsonOptions.PascalCase);
        }
    }
}
