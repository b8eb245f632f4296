using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Query;

namespace ValdaVex.Controllers.System.Webhooks;

/// <summary>
/// Controller para consultas de webhook events e deliveries.
/// Segue padrão RENRIZA: inclui action GetByKey e métodos customizados.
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
    /// Lista todos os webhook events.
    /// </summary>
    /// <returns>Lista de webhook events</returns>
    [HttpGet]
    [RequirePermission("admin.webhooks", AccessLevel.Read)]
    [ProducesResponseType(typeof(IQueryable<WebhookEventDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WebhookEventDto>> Get()
    {
        // Returns the repository query unmaterialized, so any OData query options the pipeline
        // applies act on it before it is enumerated.
        return Ok(webhookEventsService.Get());
    }

    /// <summary>
    /// Obtém webhook event por ID.
    /// </summary>
    /// <param name="id">ID do evento (GUID)</param>
    /// <returns>Webhook event</returns>
    [HttpGet("{id}")]
    [RequirePermission("admin.webhooks", AccessLevel.Read)]
    [ProducesResponseType(typeof(WebhookEventDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WebhookEventDto>> Get([FromRoute] string id)
    {
        // The id is passed as the raw route string; no GUID format check happens here.
        var item = await webhookEventsService.GetByKeyAsync(id);
        if (item == null)
        {
            // A missing event gives a 404 through the shared not-found helper with the
            // WEBHOOK_EVENT code.
            return RENRIZANotFound("WEBHOOK_EVENT", id);
        }
        return Ok(item);
    }

    /// <summary>
    /// Obtém deliveries de um evento.
    /// </summary>
    /// <param name="id">ID do evento (GUID)</param>
    /// <returns>Lista de deliveries</returns>
    [HttpGet("{id}/deliveries")]
    [RequirePermission("admin.webhooks", AccessLevel.Read)]
    [ProducesResponseType(typeof(List<WebhookDeliveryDto>), StatusCodes.Status200OK)]
    public ActionResult GetDeliveries([FromRoute] string id)
    {
        // Materialized with ToList before serializing; an unknown event id is not turned into a
        // 404 here and yields whatever the repository returns.
        var deliveries = webhookEventsService.GetDeliveries(id).ToList();
        return new JsonResult(deliveries, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Re-enfileira um evento para nova tentativa de envio.
    /// </summary>
    /// <param name="id">ID do evento (GUID)</param>
    /// <returns>Webhook event atualizado</returns>
    [HttpPost("{id}/retry")]
    [RequirePermission("admin.webhooks", AccessLevel.All)]
    [ProducesResponseType(typeof(WebhookEventDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Retry([FromRoute] string id)
    {
        // The 400 and 404 outcomes are not produced in this method, so they depend on how
        // RetryAsync fails.
        var item = await webhookEventsService.RetryAsync(id);
        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }
}
