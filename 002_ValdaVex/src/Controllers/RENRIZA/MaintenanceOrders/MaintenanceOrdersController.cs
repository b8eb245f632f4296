/*
 * Serves maintenance orders, identified by the composite key maintenance number, plan id and
 * document entry, for reading, create, update and delete, plus generation of follow-up documents.
 * Write actions pass two gates: the method attribute needs full access on one of four permission
 * names, then CanWriteOrderOf narrows it using the BaseObjectType of the plan (on create) or of
 * the stored order (on update and delete). The document-generation actions use only the attribute,
 * naming the two maintenance permissions, and forward to a separate documents repository. Each
 * write reads the caller's "UserCode" claim and passes it to the repository.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Controllers;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.MaintenanceOrders
{
    /// <summary>
    /// Class-level read access covers GetByKey and the list GET; each write action adds its own
    /// full-access attribute.
    /// </summary>
    [Route("api/renriza/MaintenanceOrders")]
    [Tags("Maintenance Orders")]
    [RequirePermissionAny(AccessLevel.Read, "resources", "tools", "internal-maintenance", "external-maintenance")]
    public class MaintenanceOrdersController : BaseODataController
    {
        // Convencion "resources"/"tools" segun Resource.BaseObjectType (tool vs resource).
        private const string ToolBaseObjectType = "tool";

        /// <summary>
        /// Handles list, lookup, create, update and delete of orders.
        /// </summary>
        private readonly IMaintenanceOrdersRepository maintenanceOrdersService;
        /// <summary>
        /// Used only by the four document-generation actions.
        /// </summary>
        private readonly IMaintenanceOrderDocumentsRepository orderDocumentsService;
        // Repo del plan (no de la orden).
        private readonly IMaintenancePlansRepository maintenancePlansService;

        public MaintenanceOrdersController(
            IMaintenanceOrdersRepository maintenanceOrdersService,
            IMaintenanceOrderDocumentsRepository orderDocumentsService,
            IMaintenancePlansRepository maintenancePlansService)
        {
            this.maintenanceOrdersService = maintenanceOrdersService;
            this.orderDocumentsService = orderDocumentsService;
            this.maintenancePlansService = maintenancePlansService;
        }

        /// <summary>
        /// Full control on either maintenance permission is enough for any order; otherwise the
        /// required permission follows the object type. Example: BaseObjectType "Tool" equals
        /// "tool" ignoring case, so "tools" is required; "Machine", an empty string or null differ
        /// from "tool" and require "resources".
        /// </summary>
        private bool CanWriteOrderOf(string baseObjectType) =>
            HasFullControl("internal-maintenance", "external-maintenance") ||
            HasFullControl(string.Equals(baseObjectType, ToolBaseObjectType, StringComparison.OrdinalIgnoreCase)
                ? "tools"
                : "resources");

        [HttpGet]
        public ActionResult<IQueryable<MaintenanceOrderDto>> Get() => Ok(maintenanceOrdersService.Get());

        /// <summary>
        /// Route segments map by name onto the three key parameters, and CreatedAtAction in Post
        /// fills these same names.
        /// </summary>
        [HttpGet("{keyMaintenanceNumber}/{keyPlanId}/{keyDocEntry}")]
        [ProducesResponseType(typeof(MaintenanceOrderDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<MaintenanceOrderDto>> GetByKey(
            [FromRoute] int keyMaintenanceNumber,
            [FromRoute] string keyPlanId,
            [FromRoute] int keyDocEntry)
        {
            var dto = await maintenanceOrdersService.GetByKeyAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry);
            // A null result becomes the project's not-found response, which is given the entity
            // label and all three key parts.
            if (dto == null) return RENRIZANotFound("MAINTENANCE_ORDER", keyMaintenanceNumber, keyPlanId, keyDocEntry);
            return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
        }

        // El cliente envia la orden suelta (sin {key} en la URL).
        [HttpPost]
        [RequirePermissionAny(AccessLevel.Full, "resources", "tools", "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenanceOrderDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<MaintenanceOrderDto>> Post([FromBody] MaintenanceOrderDto dto)
        {
            // Autoridad por el plan: regla resources/tools.
            MaintenancePlanDto? plan = await maintenancePlansService.GetByKeyAsync(dto.MaintenanceNumber, dto.PlanId);
            // A missing plan skips the CanWriteOrderOf check, so creation then proceeds under the
            // method attribute alone.
            if (plan != null && !CanWriteOrderOf(plan.BaseObjectType)) return RENRIZAForbidden();

            // Without a "UserCode" claim the user code passed on is the literal "System".
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var created = await maintenanceOrdersService.CreateAsync(dto, userCode);
            // The route values name GetByKey's parameters exactly and take the key from the
            // created record, not the request body, so the Location header points at the stored
            // order; the body here goes through default formatting, not the PascalCase options.
            return CreatedAtAction(nameof(GetByKey),
                new { keyMaintenanceNumber = created.MaintenanceNumber, keyPlanId = created.PlanId, keyDocEntry = created.DocEntry },
                created);
        }

        [HttpPut("{keyMaintenanceNumber}/{keyPlanId}/{keyDocEntry}")]
        [RequirePermissionAny(AccessLevel.Full, "resources", "tools", "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenanceOrderDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<MaintenanceOrderDto>> Put(
            [FromRoute] int keyMaintenanceNumber,
            [FromRoute] string keyPlanId,
            [FromRoute] int keyDocEntry,
            [FromBody] MaintenanceOrderDto dto)
        {
            // Autoridad por el baseObjectType guardado en la orden.
            MaintenanceOrderDto? current = await maintenanceOrdersService.GetByKeyAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry);
            // The check uses the stored order's BaseObjectType, not the incoming DTO's, so
            // changing the type in the body does not change which permission applies; a missing
            // order skips the check and the update call still runs.
            if (current != null && !CanWriteOrderOf(current.BaseObjectType)) return RENRIZAForbidden();

            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // The route key identifies the order; the DTO carries the new values, and the
            // repository's return value is what is serialized.
            var updated = await maintenanceOrdersService.UpdateAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry, dto, userCode);
            return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete("{keyMaintenanceNumber}/{keyPlanId}/{keyDocEntry}")]
        [RequirePermissionAny(AccessLevel.Full, "resources", "tools", "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult> Delete(
            [FromRoute] int keyMaintenanceNumber,
            [FromRoute] string keyPlanId,
            [FromRoute] int keyDocEntry,
            [FromQuery] bool series = false)
        {
            MaintenanceOrderDto? current = await maintenanceOrdersService.GetByKeyAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry);
            // Same stored-type rule as Put; when the order is not found the delete call is still
            // made.
            if (current != null && !CanWriteOrderOf(current.BaseObjectType)) return RENRIZAForbidden();

            // series is false unless the query string sets it and goes to the repository as given;
            // success always yields 204 with no body.
            await maintenanceOrdersService.DeleteAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry, series);
            return NoContent();
        }

        // --- Generate Doc

        [HttpPost("{keyMaintenanceNumber}/{keyPlanId}/{keyDocEntry}/work-order")]
        [RequirePermissionAny(AccessLevel.Full, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenanceOrderDocumentResultDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<MaintenanceOrderDocumentResultDto>> CreateWorkOrder(
            [FromRoute] int keyMaintenanceNumber,
            [FromRoute] string keyPlanId,
            [FromRoute] int keyDocEntry)
        {
            // Only the maintenance permissions at full level apply; the order's BaseObjectType is
            // not consulted, and any not-found or conflict outcome comes from the repository.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await orderDocumentsService.CreateWorkOrderAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry, userCode);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{keyMaintenanceNumber}/{keyPlanId}/{keyDocEntry}/service-call")]
        [RequirePermissionAny(AccessLevel.Full, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenanceOrderDocumentResultDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<MaintenanceOrderDocumentResultDto>> CreateServiceCall(
            [FromRoute] int keyMaintenanceNumber,
            [FromRoute] string keyPlanId,
            [FromRoute] int keyDocEntry)
        {
            // Same flow as the work-order action, calling the service-call creator with the route
            // key and user code.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await orderDocumentsService.CreateServiceCallAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry, userCode);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{keyMaintenanceNumber}/{keyPlanId}/{keyDocEntry}/activity")]
        [RequirePermissionAny(AccessLevel.Full, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenanceOrderDocumentResultDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<MaintenanceOrderDocumentResultDto>> CreateActivity(
            [FromRoute] int keyMaintenanceNumber,
            [FromRoute] string keyPlanId,
            [FromRoute] int keyDocEntry)
        {
            // Same flow again, creating an activity for the order named by the route.
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await orderDocumentsService.CreateActivityAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry, userCode);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{keyMaintenanceNumber}/{keyPlanId}/{keyDocEntry}/interruption")]
        [RequirePermissionAny(AccessLevel.Full, "internal-maintenance", "external-maintenance")]
        [ProducesResponseType(typeof(MaintenanceOrderDocumentResultDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<MaintenanceOrderDocumentResultDto>> CreateInterruption(
            [FromRoute] int keyMaintenanceNumber,
            [FromRoute] string keyPlanId,
            [FromRoute] int keyDocEntry,
            [FromBody] MaintenanceOrderInterruptionRequestDto? request)
        {
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // The request body is nullable and goes to the repository as given, null included;
            // checking its contents is left to that method.
            var result = await orderDocumentsService.CreateInterruptionAsync(keyMaintenanceNumber, keyPlanId, keyDocEntry, request, userCode);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
