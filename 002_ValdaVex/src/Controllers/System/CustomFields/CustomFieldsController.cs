/*
 * Serves custom fields in two ways: it manages their stored configurations, and it reads and
 * writes their values on individual records. Configuration create, update, delete, validate and
 * batch save go to the custom-fields repository. Entity and source lists come from the metadata
 * service. Value reads and writes, key property names and diagnostics go through the projection
 * service. Every action carries the class's View requirement on grid-custom-fields. The
 * configuration-changing actions also declare Update. Saving record values does its own check
 * against the permission resource mapped to the target entity.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Data;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.CustomFields
{
    /// <summary>
    /// This View requirement is declared once for the whole class, so it sits on every action,
    /// including the record value reads and writes.
    /// </summary>
    [Route("api/system/CustomFields")]
    [Tags("Custom Field Configuration")]
    [RequirePermission("grid-custom-fields", AccessLevel.View)]
    public class CustomFieldsController : BaseODataController
    {
        /// <summary>
        /// Stores and checks custom-field configurations: single and per-entity reads, create,
        /// update, delete, validation and batch save.
        /// </summary>
        private readonly ICustomFieldsRepository customFieldsService;
        /// <summary>
        /// Handles the values behind the configurations: batch and single-record reads,
        /// single-record writes, key property names, diagnostics and the permission resource of an
        /// entity.
        /// </summary>
        private readonly ICustomFieldProjectionService projectionService;
        private readonly ICustomFieldMetadataService metadataService;
        /// <summary>
        /// This and permissionRegistry are used only by SaveRecordValues for its per-entity write
        /// check.
        /// </summary>
        private readonly IAuthorizationService authorizationService;
        private readonly IPermissionRegistry permissionRegistry;

        public CustomFieldsController(ICustomFieldsRepository customFieldsService, ICustomFieldProjectionService projectionService, ICustomFieldMetadataService metadataService, IAuthorizationService authorizationService, IPermissionRegistry permissionRegistry)
        {
            this.customFieldsService = customFieldsService;
            this.projectionService = projectionService;
            this.metadataService = metadataService;
            this.authorizationService = authorizationService;
            this.permissionRegistry = permissionRegistry;
        }

        /// <summary>
        /// Lists the supported target entities with their custom-field information.
        /// </summary>
        [HttpGet("entities")]
        [ProducesResponseType(typeof(List<CustomFieldEntityInfo>), 200)]
        public async Task<ActionResult> GetEntities()
        {
            var result = await metadataService.GetEntitiesAsync();
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Source table metadata for one target entity.
        /// </summary>
        [HttpGet("entity/{entityName}/sources")]
        [ProducesResponseType(typeof(CustomFieldSourceMetadata), 200)]
        public async Task<ActionResult> GetSources([FromRoute] string entityName)
        {
            var result = await metadataService.GetSourcesAsync(entityName);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Diagnostics for one entity's custom-field projection.
        /// </summary>
        [HttpGet("entity/{entityName}/diagnostics")]
        [ProducesResponseType(typeof(List<CustomFieldDiagnostic>), 200)]
        public ActionResult GetDiagnostics([FromRoute] string entityName)
        {
            // Diagnostics are computed synchronously by the projection service, so this action is
            // not async.
            return new JsonResult(projectionService.GetDiagnostics(entityName), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Validates the posted <see cref="CustomFieldDto"/> without saving it.
        /// </summary>
        [HttpPost("validate")]
        [RequirePermission("grid-custom-fields", AccessLevel.Update)]
        [ProducesResponseType(typeof(CustomFieldValidationResult), 200)]
        public async Task<ActionResult> Validate([FromBody] CustomFieldDto dto)
        {
            // CheckAsync only validates and nothing is stored, yet the action still asks for
            // Update, the same level as saving.
            var result = await customFieldsService.CheckAsync(dto);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<CustomFieldDto>), 200)]
        public ActionResult<IQueryable<CustomFieldDto>> Get()
        {
            // This is the only action that hands an IQueryable to Ok, so its body goes through the
            // app's output formatters rather than the PascalCase JsonResult used by the other
            // actions.
            return Ok(customFieldsService.Get());
        }

        /// <summary>
        /// Lists the configured custom fields for one entity type.
        /// </summary>
        [HttpGet("entity/{entityName}")]
        [ProducesResponseType(typeof(List<CustomFieldDto>), 200)]
        public async Task<ActionResult> GetByEntity([FromRoute] string entityName)
        {
            var result = await customFieldsService.GetByEntityAsync(entityName);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Gets a single custom field configuration by its synthetic key.
        /// </summary>
        [HttpGet("{key:int}")]
        [ProducesResponseType(typeof(CustomFieldDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<CustomFieldDto>> Get([FromRoute] int key)
        {
            var result = await customFieldsService.GetByKeyAsync(key);
            if (result == null)
            {
                // A missing configuration becomes a not-found response naming CUSTOM_FIELD, with
                // the numeric key converted to text.
                return RENRIZANotFound("CUSTOM_FIELD", key.ToString());
            }

            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost]
        [RequirePermission("grid-custom-fields", AccessLevel.Update)]
        [ProducesResponseType(typeof(CustomFieldDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> Post([FromBody] CustomFieldDto dto)
        {
            var result = await customFieldsService.CreateAsync(dto);
            // The 201 status is set on the JsonResult itself, so the created DTO is the body and
            // no location header is added.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
        }

        [HttpPut("{key:int}")]
        [RequirePermission("grid-custom-fields", AccessLevel.Update)]
        [ProducesResponseType(typeof(CustomFieldDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Put([FromRoute] int key, [FromBody] CustomFieldDto dto)
        {
            // Nothing here inspects the result, so the declared 400 and 404 outcomes can only come
            // from UpdateAsync itself.
            var result = await customFieldsService.UpdateAsync(key, dto);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete("{key:int}")]
        [RequirePermission("grid-custom-fields", AccessLevel.Update)]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] int key)
        {
            // The action always answers 204 once DeleteAsync completes; any failure has to surface
            // from that call.
            await customFieldsService.DeleteAsync(key);
            return NoContent();
        }

        /// <summary>
        /// Resolves custom-field values for a batch of composite keys in a single round-trip.
        /// </summary>
        /// <param name="entityName">Target entity type.</param>
        /// <param name="request">Carrier of the keys and the requested field names.</param>
        /// <returns>Each key mapped to a dictionary of field values.</returns>
        [HttpPost("values/{entityName}")]
        [ProducesResponseType(typeof(Dictionary<string, Dictionary<string, object?>>), 200)]
        public async Task<ActionResult> ResolveValues(
            [FromRoute] string entityName,
            [FromBody] CustomFieldValuesRequest request)
        {
            // All keys are resolved in one call, and the result maps each normalized key to a
            // dictionary of field name to value. A null Fields list is passed through unchanged,
            // so the projection service decides which fields to return.
            IReadOnlyDictionary<string, Dictionary<string, object?>> values =
                await projectionService.ResolveValuesAsync(entityName, request.Keys, request.Fields);
            return new JsonResult(values, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Key-segment property names, in <c>PK1..PKn</c> order, of an entity.
        /// </summary>
        [HttpGet("entity/{entityName}/keyFields")]
        [ProducesResponseType(typeof(List<string>), 200)]
        public ActionResult GetKeyFields([FromRoute] string entityName)
        {
            // The names come back in the same PK1..PKn order that CustomFieldRecordRequest.Key
            // uses for its entries.
            return new JsonResult(projectionService.GetKeyPropertyNames(entityName), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Resolves configured custom-field values for one main record addressed
        /// by its composite key (<see cref="CustomFieldRecordRequest"/>).
        /// </summary>
        [HttpPost("record/{entityName}")]
        [ProducesResponseType(typeof(Dictionary<string, object?>), 200)]
        public async Task<ActionResult> GetRecordValues(
            [FromRoute] string entityName,
            [FromBody] CustomFieldRecordRequest request)
        {
            // Key maps each PKn to its segment value. For example, {"PK1": "A100", "PK2": "3"}
            // addresses a two-part key, and the result maps each configured field name of that
            // record to its value.
            Dictionary<string, object?> values =
                await projectionService.GetRecordValuesAsync(entityName, request.Key);
            return new JsonResult(values, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Writes configured custom-field values of one main record addressed by
        /// its composite key (<see cref="CustomFieldRecordSaveRequest"/>).
        /// Returns the names of the fields that could not be saved.
        /// </summary>
        [HttpPut("record/{entityName}")]
        [ProducesResponseType(typeof(List<string>), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        public async Task<ActionResult> SaveRecordValues(
            [FromRoute] string entityName,
            [FromBody] CustomFieldRecordSaveRequest request)
        {
            // Saving a record's fields is an edit of that record, so the caller
            // needs the highest grantable level on the entity's permission resource.
            var permissionResource = projectionService.GetPermissionResourceForEntity(entityName);
            // An entity without a mapped permission resource cannot be checked, so the write is
            // refused rather than allowed.
            if (permissionResource == null)
            {
                return Forbid();
            }
            // The highest grantable level is required because saving values counts as editing the
            // record. For example, if the resource is sales.orders and its highest level has the
            // integer value 3, the policy name built below is Perm:sales.orders:3.
            var writeLevel = permissionRegistry.GetMaxGrantableLevel(permissionResource);
            // The policy is chosen by name, with the resource and the level's integer value built
            // into it. No resource object is passed, so only the user and the policy name decide
            // the outcome.
            var authResult = await authorizationService.AuthorizeAsync(User, null, $"Perm:{permissionResource}:{(int)writeLevel}");
            if (!authResult.Succeeded)
            {
                return Forbid();
            }

            // GetSapSessionId is called only for entities that CustomFieldEntityRegistry maps to a
            // service-layer resource; every other entity gets a null session id.
            var sapSessionId = CustomFieldEntityRegistry.ServiceLayerResourceFor(entityName) != null
                ? GetSapSessionId() : null;

            // A partial save still returns 200 with the names of the fields that could not be
            // written; an empty list means none failed.
            IReadOnlyList<string> failedFields = await projectionService.SaveRecordValuesAsync(
                entityName, request.Key, request.Values, sapSessionId);
            return new JsonResult(failedFields, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("batch/{entityName}")]
        [RequirePermission("grid-custom-fields", AccessLevel.Update)]
        [ProducesResponseType(typeof(List<CustomFieldDto>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> BatchSave(
            [FromRoute] string entityName,
            [FromBody] IEnumerable<CustomFieldDto> configs)
        {
            // All posted configurations for the entity go to the repository in one call, and the
            // list it returns is sent back as the response.
            var result = await customFieldsService.BatchSaveAsync(entityName, configs);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
