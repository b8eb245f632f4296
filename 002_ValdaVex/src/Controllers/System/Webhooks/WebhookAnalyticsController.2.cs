using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Webhooks;

/// <summary>
/// Operational analytics for webhook delivery - the metric side of the Webhook Events page
/// (the per-event log with retry lives in <see cref="WebhookEventsController"/>).
/// </summary>
[Route("api/system/WebhookAnalytics")]
[Tags("Webhook Analytics")]
public class WebhookAnalyticsController : BaseODataController
{
    private readonly IWebhookAnalyticsRepository webhookAnalyticsService;

    public WebhookAnalyticsController(IWebhookAnalyticsRepository webhookAnalyticsService)
    {
        this.webhookAnalyticsService = webhookAnalyticsService;
    }

    /// <summary>
    /// Webhook delivery analytics over the trailing <paramref name="days"/> window.
    /// </summary>
    [HttpGet]
    [RequirePermission("admin.webhook-analytics", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Webhook.WebhookAnalyticsDto), 200)]
    public async Task<ActionResult> Get([FromQuery] int days = 30)
    {
        // The top lists in the result are fixed at 10 entries; only the window length comes from
        // the query, 30 days by default.
        var result = await this.webhookAnalyticsService.GetAnalyticsAsync(days, 10);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

}
