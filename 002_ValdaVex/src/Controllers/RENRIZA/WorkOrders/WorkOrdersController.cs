/*
 * Exposes work orders over HTTP under api/renriza/WorkOrders. Each route becomes a single call on
 * one of two injected repositories, and the action wraps the result for the response. Nearly every
 * action goes to the work-order repository; only material issuing goes to the material-issue
 * repository. Mutating calls mostly receive the user from GetCurrentUser. Results leave either
 * through Ok and the default formatter or through JsonResult with explicit PascalCase options, so
 * the casing of JSON keys differs between endpoints.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Errors;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrders
{
    /// <summary>
    /// Every action sits under the class-level Read requirement. Actions that change data, and the
    /// calculation-lines lookup, also declare their own Write requirement.
    /// </summary>
    [Route("api/renriza/WorkOrders")]
    [Tags("Work Orders")]
    [RequirePermission("work-orders", AccessLevel.Read)]
    public class WorkOrdersController : BaseODataController
    {
        /// <summary>
        /// Serves every action except IssueMaterial.
        /// </summary>
        private readonly IWorkOrdersRepository workOrdersService;
        /// <summary>
        /// Used only by IssueMaterial.
        /// </summary>
        private readonly IWorkOrderMaterialIssueRepository workOrderMaterialIssueService;

        /// <summary>
        /// Both repositories come from dependency injection and are stored as given, with no null
        /// checks.
        /// </summary>
        public WorkOrdersController(
            IWorkOrdersRepository workOrdersService,
            IWorkOrderMaterialIssueRepository workOrderMaterialIssueService)
        {
            this.workOrdersService = workOrdersService;
            this.workOrderMaterialIssueService = workOrderMaterialIssueService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<WorkOrderDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<WorkOrderDto>> Get()
        {
            // The repository's IQueryable is handed to Ok without being enumerated in this method,
            // so this action runs no query of its own.
            return Ok(workOrdersService.Get());
        }

        /// <summary>
        /// Although this is a POST, it carries no Write requirement and passes no user. It returns
        /// whatever GetCreateDefaultsAsync produces.
        /// </summary>
        [HttpPost("create-defaults")]
        [ProducesResponseType(typeof(WorkOrderDto), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetCreateDefaults(CancellationToken cancellationToken = default)
        {
            // A null naming policy writes property names exactly as declared on the DTO instead of
            // the ASP.NET Core camelCase default. Clients of this endpoint read PascalCase keys,
            // like the endpoints using RenrizaJsonOptions.PascalCase.
            return new JsonResult(await workOrdersService.GetCreateDefaultsAsync(cancellationToken), new JsonSerializerOptions
            {
                PropertyNamingPolicy = null
            });
        }

        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_FTHAUPT", new string[] { })]
        [ProducesResponseType(typeof(WorkOrderDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<WorkOrderDto>> Get([FromRoute] int key)
        {
            var item = await workOrdersService.GetByKeyAsync(key);
            // A null lookup becomes the RENRIZANotFound response, tagged with WORK_ORDER and the
            // requested key. A found DTO goes through Ok and the default formatter, not the
            // PascalCase options used by the later actions.
            if (item == null) return RENRIZANotFound("WORK_ORDER", key);

            return Ok(item);
        }

        [HttpPut("{key}")]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [OptimisticConcurrency("BEAS_FTHAUPT", new string[] { })]
        [ProducesResponseType(typeof(WorkOrderDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        [ProducesResponseType(StatusCodes.Status502BadGateway)]
        public async Task<ActionResult<WorkOrderDto>> Put(
            [FromRoute] int key,
            [FromBody] WorkOrderDto dto,
            [FromQuery] bool applyDeliveryDateToPositions = false)
        {
            // The current user is read here and passed into UpdateAsync with the route key and the
            // body. applyDeliveryDateToPositions defaults to false when the query string omits it.
            var user = GetCurrentUser();
            var updated = await workOrdersService.UpdateAsync(key, dto, user, applyDeliveryDateToPositions);
            // The DTO returned by UpdateAsync is sent back as is, with no null check.
            return Ok(updated);
        }

        [HttpPost]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [ProducesResponseType(typeof(int), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status502BadGateway)]
        public async Task<ActionResult<int>> Create(
            [FromBody] JsonElement payload,
            CancellationToken cancellationToken = default)
        {
            // The raw JSON body goes to CreateFromSalesOrder without deserializing and without a
            // user lookup. The integer it returns is sent back through Ok.
            var created = await workOrdersService.CreateFromSalesOrder(payload, cancellationToken);
            return Ok(created);
        }

        [HttpPost("header")]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [ProducesResponseType(typeof(int), StatusCodes.Status200OK)]
        public async Task<ActionResult<int>> CreateHeader(
            [FromBody] JsonElement payload,
            CancellationToken cancellationToken = default)
        {
            // The body is bound as a JsonElement and deserialized here with case-insensitive
            // names, so camelCase and PascalCase keys both fill the DTO. A value that does not fit
            // its property type makes Deserialize throw before any repository call.
            var dto = JsonSerializer.Deserialize<WorkOrderDto>(payload.GetRawText(), new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // A body that is the JSON literal null, for example, deserializes to null and ends
            // here in an ArgumentException instead of reaching CreateHeaderAsync.
            if (dto is null)
            {
                throw new global::System.ArgumentException("Work order header payload is required.");
            }

            var user = GetCurrentUser();
            var created = await workOrdersService.CreateHeaderAsync(dto, user, cancellationToken);
            return Ok(created);
        }

        [HttpGet("{key}/can-close")]
        [ProducesResponseType(typeof(WorkOrderCloseCheckDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<WorkOrderCloseCheckDto>> CanClose(
            [FromRoute] int key,
            CancellationToken cancellationToken = default)
        {
            // This read-only check needs only the class-level Read permission. Its result is
            // written with RenrizaJsonOptions.PascalCase.
            var result = await workOrdersService.CanCloseAsync(key, cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{key}/close")]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [ProducesResponseType(typeof(WorkOrderDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<WorkOrderDto>> Close(
            [FromRoute] int key,
            [FromQuery] bool force = false,
            CancellationToken cancellationToken = default)
        {
            // force defaults to false when omitted and is forwarded unchanged, after the current
            // user. What it alters is left to CloseAsync.
            var result = await workOrdersService.CloseAsync(key, GetCurrentUser(), force, cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{key}/from-calculation")]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [ProducesResponseType(typeof(WorkOrderFromCalculationResultDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<WorkOrderFromCalculationResultDto>> FromCalculation(
            [FromRoute] int key,
            [FromBody] WorkOrderFromCalculationRequestDto request,
            CancellationToken cancellationToken = default)
        {
            // The extra check applies only when item codes are supplied. A null ItemCodes or an
            // empty list skips it, while a list with even one code needs full control over
            // precalculations on top of the Write permission.
            if (request.ItemCodes != null
                && request.ItemCodes.Count > 0
                && !User.HasFullControl("precalculations"))
            {
                // The 403 is thrown rather than returned. It carries the localized forbidden
                // message for the current request and a resource parameter naming precalculations,
                // and TakeOverCalculationAsync is never reached in that case.
                throw new ApiErrorException(new ApiError(
                    StatusCodes.Status403Forbidden,
                    "Forbidden",
                    ApiErrorMessages.For(HttpContext).Text(
                        "SYSTEM.MESSAGES.ERRORS.FORBIDDEN",
                        null))
                {
                    Params = new Dictionary<string, object?>
                    {
                        ["resource"] = "precalculations"
                    }
                });
            }

            // The route key, the request body, the current user and the cancellation token go to
            // TakeOverCalculationAsync in that order.
            var result = await workOrdersService.TakeOverCalculationAsync(
                key,
                request,
                GetCurrentUser(),
                cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Although it only reads, this GET requires Write permission, like the from-calculation
        /// POST. Its route id is forwarded unchanged to GetCalculationLinesWithoutItemCodeAsync.
        /// </summary>
        [HttpGet("from-calculation/{precalculationId}/lines-without-item-code")]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [ProducesResponseType(typeof(List<WorkOrderFromCalculationMissingItemDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<List<WorkOrderFromCalculationMissingItemDto>>> LinesWithoutItemCode(
            [FromRoute] int precalculationId,
            CancellationToken cancellationToken = default)
        {
            var result = await workOrdersService.GetCalculationLinesWithoutItemCodeAsync(
                precalculationId,
                cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{key}/reopen")]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [ProducesResponseType(typeof(WorkOrderDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<WorkOrderDto>> Reopen(
            [FromRoute] int key,
            [FromQuery] bool reopenPositions = false,
            CancellationToken cancellationToken = default)
        {
            // reopenPositions defaults to false and is passed before the user. In Close, by
            // contrast, the user comes before the flag.
            var result = await workOrdersService.ReopenAsync(
                key,
                reopenPositions,
                GetCurrentUser(),
                cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{key}/copy")]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [ProducesResponseType(typeof(int), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<int>> Copy(
            [FromRoute] int key,
            CancellationToken cancellationToken = default)
        {
            // The integer from CopyAsync is sent back bare through Ok, not with the PascalCase
            // options.
            var newId = await workOrdersService.CopyAsync(key, GetCurrentUser(), cancellationToken);
            return Ok(newId);
        }

        /// <summary>
        /// The GET and POST next-document-number routes share a path and differ only by HTTP
        /// method. Reading needs the class-level Read permission, and setting needs Write.
        /// </summary>
        [HttpGet("next-document-number")]
        [ProducesResponseType(typeof(WorkOrderNextNumberDto), StatusCodes.Status200OK)]
        public async Task<ActionResult<WorkOrderNextNumberDto>> GetNextDocumentNumber(
            CancellationToken cancellationToken = default)
        {
            var result = await workOrdersService.GetNextDocumentNumberAsync(cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("next-document-number")]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [ProducesResponseType(typeof(WorkOrderNextNumberDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<WorkOrderNextNumberDto>> SetNextDocumentNumber(
            [FromQuery] int number,
            CancellationToken cancellationToken = default)
        {
            // The query number is forwarded unchanged; this method does no range check of its own.
            var result = await workOrdersService.SetNextDocumentNumberAsync(number, cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("{key}/can-dispatch")]
        [ProducesResponseType(typeof(WorkOrderDispatchCheckDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<WorkOrderDispatchCheckDto>> CanDispatch(
            [FromRoute] int key,
            CancellationToken cancellationToken = default)
        {
            // This check needs only Read permission, whereas the dispatch action at the same key
            // needs Write. Neither action calls the other.
            var result = await workOrdersService.CanDispatchAsync(key, cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{key}/dispatch")]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [ProducesResponseType(typeof(WorkOrderDispatchResultDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<WorkOrderDispatchResultDto>> Dispatch(
            [FromRoute] int key,
            CancellationToken cancellationToken = default)
        {
            // The current user goes to DispatchAsync, and the result is written with PascalCase
            // options.
            var result = await workOrdersService.DispatchAsync(key, GetCurrentUser(), cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("{key}/positions/{lineNumber}/materials/{bomLineId}/issue")]
        [RequirePermission("work-orders", AccessLevel.Write)]
        [ProducesResponseType(typeof(WorkOrderMaterialIssueResultDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<WorkOrderMaterialIssueResultDto>> IssueMaterial(
            [FromRoute] int key,
            [FromRoute] int lineNumber,
            [FromRoute] int bomLineId,
            [FromBody] WorkOrderMaterialIssueRequestDto request,
            CancellationToken cancellationToken = default)
        {
            // The work-order key, position line number and BOM line id are forwarded in route
            // order, followed by the body. Unlike most other write actions, no current user is
            // passed.
            var result = await workOrderMaterialIssueService.IssueAsync(
                key,
                lineNumber,
                bomLineId,
                request,
                cancellationToken);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
