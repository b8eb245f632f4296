using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Webhooks;

/// <summary>
/// Controller para analytics de webhooks.
/// Estatísticas de envio de webhooks.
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
    /// Obtém analytics de webhooks para um período.
    /// </summary>
    /// <param name="days">Número de dias para análise (padrão: 30)</param>
    /// <returns>Dados de analytics dos webhooks</returns>
    [HttpGet]
    [RequirePermission("admin.webhook-analytics", AccessLevel.Read)]
    [ProducesResponseType(typeof(WebhookAnalyticsDto), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get([FromQuery] int days = 30)
    {
        // The second argument is fixed at 10 and cannot be set by the caller; only days comes from
        // the query.
        var analytics = await webhookAnalyticsService.GetAnalyticsAsync(days, 10);
        // Serialized with PascalCase names to match the other endpoints' JSON.
        return new JsonResult(analytics, RenrizaJsonOptions.PascalCase);
    }
}
