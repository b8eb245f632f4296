/*
 * Serves custom field definitions and their per-record values over HTTP, passing each request to
 * injected services and returning most results as JsonResult with PascalCase options. The
 * class-level attribute requires Read on "grid-custom-fields" for every action, and the definition
 * write actions raise that to Edit. The runtime value endpoints (values, record, keyFields) go
 * through the projection service, which resolves and saves values against an entity's primary key
 * dictionary. Before saving record values, SaveRecordValues also runs its own policy check against
 * a per-entity permission resource, on top of the class-level requirement. The controller holds no
 * request state beyond its injected services.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.CustomFields;

/// <summary>
/// Request body for 
/// POST /api/system/CustomFields/values/{entityName}
/// </summary>
public class CustomFieldValuesRequest
{
    /// <summary>
    /// Fields is nullable and passed on unchanged, while Keys defaults to an empty list so a body
    /// without it still binds to a non-null list.
    /// </summary>
    public List<string>? Fields { get; set; }
    public List<string> Keys { get; set; } = new();
}

/// <summary>
/// Request body for 
/// POST /api/system/CustomFields/record/{entityName}
/// PUT /api/system/CustomFields/record/{entityName}
/// </summary>
public class CustomFieldRecordRequest
{
    /// <summary>
    /// Key/Value dictionary of primary key columns -> values.
    /// Example: { "CustomerId": "ACME" }
    /// </summary>
    public Dictionary<string, string> Key { get; set; } = new();
}

/// <summary>
/// Reuses the inherited Key dictionary to identify the record, and Values carries the field values;
/// object values let the JSON body hold non-string types such as numbers or booleans.
/// </summary>
public class CustomFieldRecordSaveRequest : CustomFieldRecordRequest
{
    /// <summary>
    /// Key/Value dictionary of custom field keys -> values to save.
    /// Example: { "JefeAccountManager": "0003" }
    /// </summary>
    public Dictionary<string, object> Values { get; set; } = new();
}

/// <summary>
/// Read on "grid-custom-fields" applies to every action below, including the runtime value
/// endpoints; an action-level Edit attribute adds a stricter requirement on top of it.
/// </summary>
[Route("api/system/CustomFields")]
[Tags("Custom Field Configuration")]
[RequirePermission("grid-custom-fields", AccessLevel.Read)]
public class CustomFieldsController : BaseODataController
{
    /// <summary>
    /// Handles field definitions: validation, queries, create, update, delete and batch save.
    /// </summary>
    private readonly ICustomFieldsRepository customFieldsService;
    /// <summary>
    /// Handles runtime work per entity: diagnostics, key property names, value resolution, the
    /// permission resource lookup and saving values.
    /// </summary>
    private readonly ICustomFieldProjectionService projectionService;
    private readonly ICustomFieldMetadataService metadataService;
    /// <summary>
    /// Used only by SaveRecordValues to evaluate the dynamically built "Perm:" policy.
    /// </summary>
    private readonly IAuthorizationService authorizationService;
    private readonly IPermissionRegistry permissionRegistry;

    public CustomFieldsController(
        ICustomFieldsRepository customFieldsService,
        ICustomFieldProjectionService projectionService,
        ICustomFieldMetadataService metadataService,
        IAuthorizationService authorizationService,
        IPermissionRegistry permissionRegistry)
    {
        this.customFieldsService = customFieldsService;
        this.projectionService = projectionService;
        this.metadataService = metadataService;
        this.authorizationService = authorizationService;
        this.permissionRegistry = permissionRegistry;
    }

    // ─── Querying metadata tree (consumed by Admin SPA) ─────────────

    [HttpGet("entities")]
    [ProducesResponseType(typeof(List<CustomFieldEntityInfo>), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetEntities()
    {
        var result = await metadataService.GetEntitiesAsync();
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("entity/{entityName}/sources")]
    [ProducesResponseType(typeof(CustomFieldSourceMetadata), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetSources([FromRoute] string entityName)
    {
        // entityName is taken from the route and passed through without checks here; the metadata
        // service decides what an unknown name returns.
        var result = await metadataService.GetSourcesAsync(entityName);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("entity/{entityName}/diagnostics")]
    [ProducesResponseType(typeof(List<CustomFieldDiagnostic>), StatusCodes.Status200OK)]
    public ActionResult GetDiagnostics([FromRoute] string entityName)
    {
        // Synchronous call, so this action returns a plain ActionResult instead of a Task.
        var diagnostics = projectionService.GetDiagnostics(entityName);
        return new JsonResult(diagnostics, RenrizaJsonOptions.PascalCase);
    }

    // ─── OData query endpoints (consumed by Grid) ───────────────────

    /// <summary>
    /// Pre-validates a custom field definition.
    /// Returns detailed validation errors without saving anything.
    /// </summary>
    [HttpPost("validate")]
    [RequirePermission("grid-custom-fields", AccessLevel.Edit)]
    [ProducesResponseType(typeof(CustomFieldValidationResult), StatusCodes.Status200OK)]
    public async Task<ActionResult> Validate([FromBody] CustomFieldDto dto)
    {
        var result = await customFieldsService.CheckAsync(dto);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<CustomFieldDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<CustomFieldDto>> Get()
    {
        // Returned through Ok instead of JsonResult, so the PascalCase options used elsewhere are
        // not applied here and the queryable goes to the standard output pipeline of the OData
        // base controller.
        return Ok(customFieldsService.Get());
    }

    [HttpGet("entity/{entityName}")]
    [ProducesResponseType(typeof(List<CustomFieldDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetByEntity([FromRoute] string entityName)
    {
        var result = await customFieldsService.GetByEntityAsync(entityName);
        // PascalCase matches the Admin SPA's TypeScript interface fields
        // (FieldId, EntityName, FieldKey, FieldType, …).
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("{key:int}")]
    [ProducesResponseType(typeof(CustomFieldDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<CustomFieldDto>> Get([FromRoute] int key)
    {
        var dto = await customFieldsService.GetByKeyAsync(key);
        // A missing definition becomes a not-found response naming the entity "CustomField" and
        // the FieldId that was requested.
        if (dto is null)
            return RENRIZANotFound("CustomField", ("FieldId", key.ToString()));

        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    // ─── Write operations ────────────────────────────────────────────

    [HttpPost]
    [RequirePermission("grid-custom-fields", AccessLevel.Edit)]
    [ProducesResponseType(typeof(CustomFieldDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> Post([FromBody] CustomFieldDto dto)
    {
        var result = await customFieldsService.CreateAsync(dto);
        // The 201 status is set directly on the JsonResult, so unlike CreatedAtAction no Location
        // header is added.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    [HttpPut("{key:int}")]
    [RequirePermission("grid-custom-fields", AccessLevel.Edit)]
    [ProducesResponseType(typeof(CustomFieldDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Put([FromRoute] int key, [FromBody] CustomFieldDto dto)
    {
        // This action maps no result to 404 itself, unlike GET by key, so a missing key has to be
        // reported by the service.
        var result = await customFieldsService.UpdateAsync(key, dto);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{key:int}")]
    [RequirePermission("grid-custom-fields", AccessLevel.Edit)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        // NoContent is reached only once DeleteAsync completes; a failure raised by the service
        // skips it.
        await customFieldsService.DeleteAsync(key);
        return NoContent();
    }

    // ─── Runtime Values & Records endpoints (consumed by Grid & Record Dialog) ───

    /// <summary>
    /// Batch resolve custom field values for multiple record primary keys.
    /// POST /api/system/CustomFields/values/{entityName}
    /// </summary>
    [HttpPost("values/{entityName}")]
    [ProducesResponseType(typeof(Dictionary<string, Dictionary<string, object>>), StatusCodes.Status200OK)]
    public async Task<ActionResult> ResolveValues(
        [FromRoute] string entityName,
        [FromBody] CustomFieldValuesRequest request)
    {
        // Keys lists the record keys to resolve and Fields narrows which custom fields are
        // returned; the response is a dictionary per record of field key to value.
        var result = await projectionService.ResolveValuesAsync(
            entityName,
            request.Keys,
            request.Fields);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Returns property names that form the entity’s primary key.
    /// GET /api/system/CustomFields/entity/{entityName}/keyFields
    /// </summary>
    [HttpGet("entity/{entityName}/keyFields")]
    [ProducesResponseType(typeof(List<string>), StatusCodes.Status200OK)]
    public ActionResult GetKeyFields([FromRoute] string entityName)
    {
        var metadata = projectionService.GetKeyPropertyNames(entityName);
        return new JsonResult(metadata, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Resolves custom fields for a single entity record for the Dialog card.
    /// POST /api/system/CustomFields/record/{entityName}
    /// </summary>
    [HttpPost("record/{entityName}")]
    [ProducesResponseType(typeof(Dictionary<string, object>), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetRecordValues(
        [FromRoute] string entityName,
        [FromBody] CustomFieldRecordRequest request)
    {
        // request.Key maps each primary key column to its value, for example CustomerId to ACME,
        // and identifies a single record.
        var result = await projectionService.GetRecordValuesAsync(entityName, request.Key);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Validates and saves custom field values.
    /// PUT /api/system/CustomFields/record/{entityName}
    /// Body: { "key": { "CustomerId": "ACME" }, "values": { "JefeAccountManager": "0003" } }
    /// </summary>
    [HttpPut("record/{entityName}")]
    [ProducesResponseType(typeof(List<string>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    public async Task<ActionResult> SaveRecordValues(
        [FromRoute] string entityName,
        [FromBody] CustomFieldRecordSaveRequest request)
    {
        // Custom fields are written under the per-entity permission
        // resource (e.g. "grid-customer") so that holding grid-customer
        // automatically grants custom-field writes for the same entity.
        // Falls back to 403 when the entity isn't grid-exposed — there's
        // no resource to evaluate against, so the write is unsafe.
        var resource = projectionService.GetPermissionResourceForEntity(entityName);
        if (resource is null)
            return Forbid();

        // The caller must hold the highest level the registry allows to be granted for this
        // resource, not a fixed level; the policy name joins the resource with that level's
        // integer value, for example "Perm:grid-customer:" followed by the number.
        var maxGrantable = permissionRegistry.GetMaxGrantableLevel(resource);
        var authzResult = await authorizationService.AuthorizeAsync(
            User, null, $"Perm:{resource}:{(int)maxGrantable}");
        // A failed policy check returns Forbid before any value reaches the projection service.
        if (!authzResult.Succeeded)
            return Forbid();

        // The session id is read only for entities that the entity registry maps to a Service
        // Layer resource; every other entity saves with a null session id.
        var sapSessionId = BeasBusiness.Data.CustomFieldEntityRegistry.ServiceLayerResourceFor(entityName) != null
            ? GetSapSessionId() : null;
        var result = await projectionService.SaveRecordValuesAsync(
            entityName,
            request.Key,
            request.Values,
            sapSessionId);
        // The response is a list of strings, as the ProducesResponseType attribute declares.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Save multiple field definitions in one transaction.
    /// POST /api/system/CustomFields/batch/{entityName}
    /// </summary>
    [HttpPost("batch/{entityName}")]
    [RequirePermission("grid-custom-fields", AccessLevel.Edit)]
    [ProducesResponseType(typeof(List<CustomFieldDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> BatchSave([FromRoute] string entityName, [FromBody] IEnumerable<CustomFieldDto> configs)
    {
        // The route's entityName and the body's definitions are passed together, so the service
        // can tie each config to that entity when it saves them.
        var result = await customFieldsService.BatchSaveAsync(entityName, configs);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
