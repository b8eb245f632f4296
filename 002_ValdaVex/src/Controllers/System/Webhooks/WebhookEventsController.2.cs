using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Webhooks;

/// <summary>
/// The Webhook Events log whose KPIs come from <see cref="WebhookAnalyticsController"/>.
/// Events can be read, their delivery attempts listed, and failed events re-queued.
/// </summary>
[Route("api/system/WebhookEvents")]
[Tags("Webhook Events")]
public class WebhookEventsController : BaseODataController
{
    private readonly IWebhookEventsRepository webhookEventsService;

    public WebhookEventsController(IWebhookEventsRepository webhookEventsService)
    {
        this.webhookEventsService = webhookEventsService;
    }

    /// <summary>
    /// Every webhook event as an OData queryable.
    /// </summary>
    [HttpGet]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.Webhook.WebhookEventDto>), 200)]
    public ActionResult<IQueryable<BeasBusiness.Models.Webhook.WebhookEventDto>> Get()
    {
        // The queryable is returned without materializing so OData query options can be applied to
        // it before it is enumerated.
        return Ok(this.webhookEventsService.Get());
    }

    /// <summary>
    /// Returns a specific webhook event by its string id.
    /// </summary>
    [HttpGet("{id}")]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Webhook.WebhookEventDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BeasBusiness.Models.Webhook.WebhookEventDto>> Get([FromRoute] string id)
    {
        var wEvent = await this.webhookEventsService.GetByKeyAsync(id);

        // A missing event gives a 404 naming the entity and the looked-up id.
        if (wEvent == null)
            return RENRIZANotFound("WebhookEvent", ("Id", id));

        return Ok(wEvent);
    }

    /// <summary>
    /// Returns the per-subscriber delivery attempts for an event.
    /// </summary>
    [HttpGet("{id}/deliveries")]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Webhook.WebhookDeliveryDto>), 200)]
    public ActionResult GetDeliveries([FromRoute] string id)
    {
        // Unlike the single-event read, an unknown id is not checked here and yields an empty list
        // with 200 rather than 404.
        var deliveries = this.webhookEventsService.GetDeliveries(id).ToList();
        return new JsonResult(deliveries, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Re-queues a failed webhook event for another delivery attempt.
    /// </summary>
    [HttpPost("{id}/retry")]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Webhook.WebhookEventDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Retry([FromRoute] string id)
    {
        // Whatever RetryAsync returns is sent with 200; the 400 and 404 listed above can only come
        // from the repository or from exceptions raised there.
        var result = await this.webhookEventsService.RetryAsync(id);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
