/*
 * Backs material issue and allocation for work orders by forwarding each request to the injected
 * repository and writing its result with the PascalCase JSON options. Unlike the other controllers
 * it derives from ControllerBase with ApiController. Its two posting actions take the caller from
 * the "UserCode" claim instead of GetCurrentUser, along with the request's cancellation token.
 * Reads need View on either of two permissions, auto-assign needs Edit on either, and posting and
 * allocating each need Edit on one specific permission.
 */
using System.Threading;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.WoMaterialIssue;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.WoMaterialIssues;

[ApiController]
[Route("api/renriza/WoMaterialIssues")]
[Tags("Wo Material Issues")]
[RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.View, "wo-material-issue", "wo-allocation")]// Quyền xem data trình tạo chứng từ xuất kho
public class WoMaterialIssuesController : ControllerBase
{
    private readonly IWoMaterialIssuesRepository woMaterialIssuesService;

    public WoMaterialIssuesController(IWoMaterialIssuesRepository woMaterialIssuesService)
    {
        this.woMaterialIssuesService = woMaterialIssuesService;
    }

    [HttpGet("demand-lines")]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Views.WoReservationDemand.WoReservationDemandDto>), 200)]
    public async Task<ActionResult> GetDemandLines([FromQuery] int workOrderId, [FromQuery] int? positionId)
    {
        List<BeasBusiness.Models.Views.WoReservationDemand.WoReservationDemandDto>? entity;
        // The repository returns a query that ToListAsync runs here, so the list is fully loaded
        // before it is serialized; a null positionId is passed through unchanged.
        entity = await woMaterialIssuesService.GetDemandLines(workOrderId, positionId).ToListAsync();
        return new JsonResult(entity, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("stock")]
    [ProducesResponseType(typeof(List<WoMaterialIssueStockDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetStock([FromBody] WoMaterialIssueStockRequestDto? request)
    {
        List<WoMaterialIssueStockDto>? entity;
        // Whatever comes back, null included, is written with status 200; this method has no 404
        // branch.
        entity = await woMaterialIssuesService.GetStockAsync(request);
        return new JsonResult(entity, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("auto-assign")]
    [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.Edit, "wo-material-issue", "wo-allocation")]
    [ProducesResponseType(typeof(WoMaterialIssueAutoAssignResultDto), 200)]
    public async Task<ActionResult> AutoAssign([FromBody] WoMaterialIssueAutoAssignRequestDto? request)
    {
        WoMaterialIssueAutoAssignResultDto? entity;
        entity = await woMaterialIssuesService.AutoAssignAsync(request);
        return new JsonResult(entity, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("post")]
    [RequirePermission("wo-material-issue", BeasBusiness.Models.Permission.AccessLevel.Edit)]// Quyền chỉnh sửa trình tạo chứng từ xuất kho
    [ProducesResponseType(typeof(WoMaterialIssuePostResultDto), 200)]
    public async Task<ActionResult> Post([FromBody] WoMaterialIssuePostRequestDto? request, CancellationToken cancellationToken)
    {
        // Without a UserCode claim the repository receives "System" as the user.
        string currentUser = User.FindFirst("UserCode")?.Value ?? "System";
        WoMaterialIssuePostResultDto? entity;
        // The token is the one MVC binds for the request, so the repository can observe an aborted
        // request.
        entity = await woMaterialIssuesService.PostAsync(request, currentUser, cancellationToken);
        return new JsonResult(entity, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("allocation-target")]
    [ProducesResponseType(typeof(WoAllocationTargetDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetAllocationTarget([FromQuery] string? warehouseCode)
    {
        // A null warehouseCode is passed through, and a null result is still written with 200.
        WoAllocationTargetDto? entity = await woMaterialIssuesService.GetAllocationTargetAsync(warehouseCode);
        return new JsonResult(entity, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("allocate")]
    [RequirePermission("wo-allocation", BeasBusiness.Models.Permission.AccessLevel.Edit)]
    [ProducesResponseType(typeof(WoMaterialIssuePostResultDto), 200)]
    public async Task<ActionResult> Allocate([FromBody] WoMaterialIssueAllocationRequestDto? request, CancellationToken cancellationToken)
    {
        // Same claim fallback as Post, and the result uses the post result type.
        string currentUser = User.FindFirst("UserCode")?.Value ?? "System";
        WoMaterialIssuePostResultDto? entity = await woMaterialIssuesService.AllocateAsync(request, currentUser, cancellationToken);
        return new JsonResult(entity, RenrizaJsonOptions.PascalCase);
    }
}
