/*
 * Administers UDF configuration rows, and every read needs view permission on admin.udf-config.
 * Create, update, delete and batch save also need Modify on the same permission. Every read starts
 * from the repository's Get query: the per-entity list and the summary are shaped here, and the
 * key lookup matches a row's Code. Writes pass the DTO to the repository and echo its result as
 * PascalCase JSON.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UdfConfig;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.UdfConfigs
{
    [Route("api/system/UdfConfigs")]
    [Tags("UDF Configuration")]
    [RequirePermission("admin.udf-config", AccessLevel.View)]
    public class UdfConfigsController : BaseODataController
    {
        private readonly IUdfConfigsRepository udfConfigsService;

        public UdfConfigsController(IUdfConfigsRepository udfConfigsService)
        {
            this.udfConfigsService = udfConfigsService;
        }

        /// <summary>
        /// Returns the full, unenumerated query; the other reads filter or group this same source.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<UdfConfigDto>), 200)]
        public ActionResult<IQueryable<UdfConfigDto>> Get() => Ok(udfConfigsService.Get());

        /// <summary>Get all configs for a specific entity (maintenance page).</summary>
        [HttpGet("entity/{entityName}")]
        [ProducesResponseType(typeof(List<UdfConfigDto>), 200)]
        public ActionResult GetByEntity([FromRoute] string entityName)
        {
            // Filter and sort are composed on the query before ToList materializes it. An unknown
            // entityName gives an empty list with status 200, not a 404.
            var result = udfConfigsService.Get()
                .Where(x => x.EntityName == entityName)
                .OrderBy(x => x.FieldName)
                .ToList();
            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Get filter panel state: configured vs visible for each entity.</summary>
        [HttpGet("summary")]
        [ProducesResponseType(typeof(List<UdfConfigSummaryDto>), 200)]
        public ActionResult GetSummary()
        {
            // ToList loads every config first, and the grouping happens in memory. For an entity
            // with Labels "A", "" and null and Visible values 1, 0 and 1, ConfiguredCount is 1 and
            // VisibleCount is 2. An entity with no rows does not appear in the result at all.
            var result = udfConfigsService.Get()
                .ToList()
                .GroupBy(x => x.EntityName)
                .Select(g => new UdfConfigSummaryDto
                {
                    EntityName = g.Key,
                    ConfiguredCount = g.Count(x => !string.IsNullOrWhiteSpace(x.Label)),
                    VisibleCount = g.Count(x => x.Visible == 1)
                })
                .ToList();
            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(UdfConfigDto), 200)]
        [ProducesResponseType(404)]
        public ActionResult<UdfConfigDto> Get([FromRoute] string key)
        {
            // Takes the first row whose Code equals the key exactly; a miss returns the shared
            // not-found shape with Code.
            var result = udfConfigsService.Get().FirstOrDefault(x => x.Code == key);
            if (result == null) return RENRIZANotFound("UdfConfig", ("Code", key));
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("admin.udf-config", AccessLevel.Modify), ProducesResponseType(typeof(UdfConfigDto), 201), ProducesResponseType(400)]
        public async Task<ActionResult> Post([FromBody] UdfConfigDto dto)
        {
            var result = await udfConfigsService.CreateAsync(dto);
            // The status is set to 201 on the JsonResult directly, so the response carries the
            // created row but no Location header.
            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
        }

        [HttpPut("{key}")]
        [RequirePermission("admin.udf-config", AccessLevel.Modify), ProducesResponseType(typeof(UdfConfigDto), 200), ProducesResponseType(400), ProducesResponseType(404)]
        public async Task<ActionResult> Put([FromRoute] string key, [FromBody] UdfConfigDto dto)
        {
            // Both the route key and the body DTO go to the repository, and its returned row is
            // echoed back.
            var result = await udfConfigsService.UpdateAsync(key, dto);
            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete("{key}")]
        [RequirePermission("admin.udf-config", AccessLevel.Modify), ProducesResponseType(204), ProducesResponseType(400), ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // Returns 204 once DeleteAsync completes without throwing.
            await udfConfigsService.DeleteAsync(key);
            return NoContent();
        }

        /// <summary>Batch save all configs for an entity (maintenance page save).</summary>
        [HttpPost("batch/{entityName}")]
        [RequirePermission("admin.udf-config", AccessLevel.Modify)]
        [ProducesResponseType(typeof(List<UdfConfigDto>), 200), ProducesResponseType(400)]
        public async Task<ActionResult> BatchSave(
            [FromRoute] string entityName,
            [FromBody] IEnumerable<UdfConfigDto> configs)
        {
            // The whole list for one entity goes to the repository in a single call, and the saved
            // list is returned.
            var result = await udfConfigsService.BatchSaveAsync(entityName, configs);
            return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
        }
    }
}
