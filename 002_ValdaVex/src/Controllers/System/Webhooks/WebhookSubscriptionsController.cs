using System.Security.Claims;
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
/// Controller para subscrições de webhooks.
/// Segue padrão RENRIZA: inclui action GetByKey e métodos customizados.
/// </summary>
[Route("api/system/WebhookSubscriptions")]
[Tags("Webhook Subscriptions")]
public class WebhookSubscriptionsController : BaseODataController
{
    private readonly IWebhookSubscriptionsRepository webhookSubscriptionsService;

    public WebhookSubscriptionsController(IWebhookSubscriptionsRepository webhookSubscriptionsService)
    {
        this.webhookSubscriptionsService = webhookSubscriptionsService;
    }

    /// <summary>
    /// Lista todas as subscrições de webhooks.
    /// </summary>
    /// <returns>Lista de subscrições</returns>
    [HttpGet]
    [RequirePermission("admin.webhooks", AccessLevel.Read)]
    [ProducesResponseType(typeof(IQueryable<WebhookSubscriptionDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WebhookSubscriptionDto>> Get()
    {
        // Returns the repository query unmaterialized, so OData query options can shape it before
        // enumeration.
        return Ok(webhookSubscriptionsService.Get());
    }

    /// <summary>
    /// Lista tipos de eventos disponíveis.
    /// </summary>
    /// <returns>Lista de tipos de eventos</returns>
    [HttpGet("event-types")]
    [RequirePermission("admin.webhooks", AccessLevel.Read)]
    [ProducesResponseType(typeof(IReadOnlyList<string>), StatusCodes.Status200OK)]
    public ActionResult GetEventTypes()
    {
        // The literal event-types route is more specific than the {key} template, so routing sends
        // it here rather than treating it as a key.
        var eventTypes = webhookSubscriptionsService.GetEventTypes();

        return new JsonResult(eventTypes, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Obtém subscrição por Key.
    /// </summary>
    /// <param name="key">Key da subscrição</param>
    /// <returns>Subscrição</returns>
    [HttpGet("{key}")]
    [RequirePermission("admin.webhooks", AccessLevel.Read)]
    [ProducesResponseType(typeof(WebhookSubscriptionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WebhookSubscriptionDto>> Get([FromRoute] string key)
    {
        var item = await webhookSubscriptionsService.GetByKeyAsync(key);
        if (item == null)
        {
            // A missing subscription gives a 404 with the WEBHOOK_SUBSCRIPTION code.
            return RENRIZANotFound("WEBHOOK_SUBSCRIPTION", key);
        }
        return Ok(item);
    }

    /// <summary>
    /// Cria nova subscrição de webhook.
    /// </summary>
    /// <param name="dto">Dados da subscrição</param>
    /// <returns>Subscrição criada</returns>
    [HttpPost]
    [RequirePermission("admin.webhooks", AccessLevel.All)]
    [ProducesResponseType(typeof(WebhookSubscriptionDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> Post([FromBody] WebhookSubscriptionDto dto)
    {
        // Without a UserCode claim the change is attributed to "System", unlike page tracking,
        // which records an empty code.
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        var item = await webhookSubscriptionsService.CreateAsync(dto, userCode);

        // JsonResult with status 201 sends no Location header, unlike CreatedAtAction.
        return new JsonResult(
            item,
            RenrizaJsonOptions.PascalCase)
        { StatusCode = StatusCodes.Status201Created };
    }

    /// <summary>
    /// Atualiza subscrição de webhook.
    /// </summary>
    /// <param name="key">Key da subscrição</param>
    /// <param name="dto">Dados atualizados</param>
    /// <returns>Subscrição atualizada</returns>
    [HttpPut("{key}")]
    [RequirePermission("admin.webhooks", AccessLevel.All)]
    [ProducesResponseType(typeof(WebhookSubscriptionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Put([FromRoute] string key, [FromBody] WebhookSubscriptionDto dto)
    {
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        // The route key and the body are passed separately, so no check here compares the key with
        // any key in the dto.
        var item = await webhookSubscriptionsService.UpdateAsync(key, dto, userCode);

        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Deleta subscrição de webhook.
    /// </summary>
    /// <param name="key">Key da subscrição</param>
    [HttpDelete("{key}")]
    [RequirePermission("admin.webhooks", AccessLevel.All)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Returns 204 once DeleteAsync completes; the 404 outcome depends on how that call fails
        // for an unknown key.
        await webhookSubscriptionsService.DeleteAsync(key);
        return NoContent();
    }

    /// <summary>
    /// Regenera secret de uma subscrição existente.
    /// </summary>
    /// <param name="key">Key da subscrição</param>
    /// <returns>Subscrição com novo secret</returns>
    [HttpPost("{key}/regenerate-secret")]
    [RequirePermission("admin.webhooks", AccessLevel.All)]
    [ProducesResponseType(typeof(WebhookSubscriptionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> RegenerateSecret([FromRoute] string key)
    {
        // Attributes the new secret to the caller, or "System" without a claim.
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        var item = await webhookSubscriptionsService.RegenerateSecretAsync(key, userCode);

        // The response carries the subscription with its new secret.
        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Envia um evento de teste (ping) para a subscrição.
    /// </summary>
    /// <param name="key">Key da subscrição</param>
    /// <returns>Resultado do ping</returns>
    [HttpPost("{key}/ping")]
    [RequirePermission("admin.webhooks", AccessLevel.All)]
    [ProducesResponseType(typeof(WebhookPingResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Ping([FromRoute] string key)
    {
        // The ping result is returned as the body with status 200; a 404 depends on how PingAsync
        // fails for an unknown key.
        var item = await webhookSubscriptionsService.PingAsync(key);
        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }
}
