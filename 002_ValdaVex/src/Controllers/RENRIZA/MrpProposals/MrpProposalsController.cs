/*
 * Runs the MRP proposal actions (preassignment, request creation, purchase, make and transfer) and
 * the lookups that feed them: make and transfer defaults, split slots, link lines and price. Each
 * action hands its input and cancellation token to the repository and writes the result through
 * JsonResult with RenrizaJsonOptions.PascalCase, so those options, not the formatter defaults,
 * shape every response. Read on "mrp-scenarios" guards the whole class, and the actions that issue
 * documents add Write on their target resource through attributes. CreateRequests and CreateMake
 * narrow this further at runtime through EnsureFullControl, which throws a 403 ApiErrorException
 * naming the resource before the repository is called.
 */
using System.Data.Common;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Errors;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.MrpProposal;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.MrpProposals;

/// <summary>
/// Propostas de solicitação/pedido do MRP e suas ações: pré-atribuição, criação de
/// solicitações, compra, fabricação e transferência.
/// </summary>
[ApiController]
[Route("api/renriza/MrpProposals")]
[Tags("MRP Proposals")]
[RequirePermission("mrp-scenarios", AccessLevel.Read)]
public class MrpProposalsController : ControllerBase
{
    /// <summary>
    /// These names are shared by the attributes and the runtime checks, so both always refer to the
    /// same resource string; changing one constant changes both places.
    /// </summary>
    private const string ProductionRequestsResource = "production-requests";
    private const string PurchaseRequestsResource = "purchase-requests";
    private const string WorkOrdersResource = "work-orders";
    private const string StockTransferResource = "stock-transfer";

    private readonly IMrpProposalsRepository mrpProposalsService;

    public MrpProposalsController(IMrpProposalsRepository mrpProposalsService)
    {
        this.mrpProposalsService = mrpProposalsService;
    }

    [HttpPost("preassign")]
    [ProducesResponseType(typeof(IReadOnlyList<MrpProposalDto>), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> Preassign([FromBody] MrpPreassignRequestDto request, CancellationToken ct)
    {
        // Only the class-level Read on "mrp-scenarios" guards this POST, and the method itself
        // produces none of the 404 or 409 responses it lists.
        var result = await this.mrpProposalsService.PreassignAsync(request, ct);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("create-requests")]
    [RequirePermissionAny(AccessLevel.Write, ProductionRequestsResource, PurchaseRequestsResource)]
    [ProducesResponseType(typeof(MrpCreateRequestsResultDto), 200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> CreateRequests([FromBody] MrpCreateRequestsDto request, CancellationToken ct)
    {
        // Os dois recursos são verificados pela ação real das linhas (não só pelo lote
        // selecionado), então a escolha de um recurso nunca pode mascarar o outro.
        this.EnsureMayWrite(request, "M", ProductionRequestsResource);
        // Both checks run before anything is written. For example, a batch with lines "M" and "B"
        // from a user with full control of production-requests only passes the first check and
        // gets 403 from the second. A batch using neither action passes with just the attribute's
        // Write on either resource.
        this.EnsureMayWrite(request, "B", PurchaseRequestsResource);

        var userCode = this.User.UserCode();
        // The classifier is built from the request's localized messages and handed to the
        // repository as a function from exception to message text, so the repository reports
        // failures in this request's wording.
        var classifier = new ExceptionClassifier(ApiErrorMessages.For(this.HttpContext));

        var result =
            await this.mrpProposalsService.CreateRequestsAsync(
                request,
                userCode,
                exception => classifier.Classify(exception).Message,
                ct);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("make-defaults")]
    [ProducesResponseType(typeof(MrpMakeDefaultsDto), 200)]
    public async Task<IActionResult> GetMakeDefaults(
        [FromQuery] string? itemCode,
        [FromQuery] decimal? quantity,
        CancellationToken ct)
    {
        // A missing quantity is sent as 0, while a missing itemCode is passed through as null.
        var result = await this.mrpProposalsService.GetMakeDefaultsAsync(itemCode, quantity ?? 0m, ct);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("split-slots")]
    [ProducesResponseType(typeof(IReadOnlyList<MrpSplitSlotDto>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> SplitSlots([FromBody] MrpSplitSlotsRequestDto request, CancellationToken ct)
    {
        var result = await this.mrpProposalsService.SplitSlotsAsync(request, ct);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("link-lines")]
    [ProducesResponseType(typeof(IReadOnlyList<MrpLinkLineDto>), 200)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> GetLinkLines(
        [FromQuery] string type,
        [FromQuery] int docEntry,
        [FromQuery] string itemCode,
        CancellationToken ct)
    {
        var result = await this.mrpProposalsService.GetLinkLinesAsync(type, docEntry, itemCode, ct);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("price")]
    [ProducesResponseType(typeof(MrpItemPriceDto), 200)]
    public async Task<IActionResult> GetPrice(
        [FromQuery] string itemCode,
        [FromQuery] string supplier,
        [FromQuery] DateTime date,
        [FromQuery] decimal? quantity,
        [FromQuery] int? agreementNumber,
        CancellationToken ct)
    {
        // Here quantity and agreementNumber stay nullable when passed on, unlike make-defaults,
        // which turns a missing quantity into 0.
        var result = await this.mrpProposalsService.GetPriceAsync(
            itemCode, supplier, date, quantity, agreementNumber, ct);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("purchase")]
    [RequirePermission(PurchaseRequestsResource, AccessLevel.Write)]
    [ProducesResponseType(typeof(MrpPurchaseResultDto), 200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    [ProducesResponseType(502)]
    public async Task<IActionResult> CreatePurchase(
        [FromBody] MrpPurchaseRequestDto request,
        CancellationToken ct)
    {
        // No runtime full-control check runs here, so the attribute's Write on purchase-requests
        // is the only gate added to the class Read.
        var result =
            await this.mrpProposalsService.CreatePurchaseAsync(request, this.User.UserCode(), ct);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Emite a ordem de produção (<c>Document = 0</c>, padrão) ou a ordem de
    /// serviço (<c>Document = 1</c>) a partir de uma proposta "Fabricar".
    /// Exige controle total do recurso do documento escolhido
    /// (produção → production-requests; serviço → work-orders).
    /// </summary>
    [HttpPost("make")]
    [RequirePermissionAny(
        AccessLevel.Write,
        ProductionRequestsResource,
        WorkOrdersResource)]
    [ProducesResponseType(typeof(MrpMakeResultDto), 200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    [ProducesResponseType(502)]
    public async Task<IActionResult> CreateMake(
        [FromBody] MrpMakeRequestDto request,
        CancellationToken ct)
    {
        // The attribute admits a user with write on either resource, so this narrows it to full
        // control of the one resource the chosen document creates; without it, work-order rights
        // alone could issue a production order. Any Document value other than WorkOrder is
        // checked against production-requests.
        this.EnsureFullControl(
            request.Document == MrpMakeDocument.WorkOrder
                ? WorkOrdersResource
                : ProductionRequestsResource);

        var result = await this.mrpProposalsService.CreateMakeAsync(
            request,
            this.User.UserCode(),
            ct);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("transfer-defaults")]
    [ProducesResponseType(typeof(MrpTransferDefaultsDto), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetTransferDefaults(
        [FromQuery] int scenarioId,
        [FromQuery] string itemCode,
        [FromQuery] string? itemVersion,
        CancellationToken ct)
    {
        // itemVersion is optional and reaches the repository as null when omitted.
        var result = await this.mrpProposalsService.GetTransferDefaultsAsync(
            scenarioId, itemCode, itemVersion, ct);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("transfer")]
    [RequirePermission(StockTransferResource, AccessLevel.Write)]
    [ProducesResponseType(typeof(MrpTransferResultDto), 200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    [ProducesResponseType(502)]
    public async Task<IActionResult> CreateTransfer([FromBody] MrpTransferRequestDto request, CancellationToken ct)
    {
        // Only the request and the token are passed on; unlike purchase and make, no user code
        // goes to the repository.
        var result = await this.mrpProposalsService.CreateTransferAsync(request, ct);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Returns without any check when no line has the given action, so an empty Lines list skips
    /// the check entirely. The match uses ordinal, case-sensitive string equality, so "m" does not
    /// count as "M".
    /// </summary>
    private void EnsureMayWrite(MrpCreateRequestsDto request, string action, string resource)
    {
        var uses =
            request.Lines.Any(line => line.Action == action);

        if (!uses) return;

        this.EnsureFullControl(resource);
    }

    /// <summary>
    /// Throws rather than returning a flag, so the caller stops before the repository is called.
    /// The error carries status 403, the code "Forbidden", the localized forbidden text and the
    /// resource name in Params, and the client can read from Params which resource was missing.
    /// </summary>
    private void EnsureFullControl(string resource)
    {
        if (this.User.HasFullControl(resource)) return;

        throw new ApiErrorException(
            new ApiError(
                StatusCodes.Status403Forbidden,
                "Forbidden",
                ApiErrorMessages.For(this.HttpContext).Text("SYSTEM.MESSAGES.ERRORS.FORBIDDEN"))
            {
                Params = new Dictionary<string, object?>
                {
                    ["resource"] = resource,
                },
            });
    }
}
