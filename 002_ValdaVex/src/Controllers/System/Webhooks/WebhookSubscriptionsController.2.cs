using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Webhooks;

/// <summary>
/// Subscription CRUD for the Webhooks settings tab: who receives which domain event.
/// Uses the controller-per-entity REST convention (Get/Post/Put/Delete).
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
    /// Every subscription as an OData queryable.
    /// </summary>
    [HttpGet]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.Webhook.WebhookSubscriptionDto>), 200)]
    public ActionResult<IQueryable<BeasBusiness.Models.Webhook.WebhookSubscriptionDto>> Get()
    {
        // Left as a queryable so OData filtering and paging run against the source rather than a
        // loaded list.
        return Ok(this.webhookSubscriptionsService.Get());
    }

    /// <summary>
    /// Known event types, for the subscription editor's suggestions.
    /// </summary>
    [HttpGet("event-types")]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(IReadOnlyList<string>), 200)]
    public ActionResult GetEventTypes()
    {
        // The list only feeds editor suggestions; nothing here stops a subscription from naming
        // another event type.
        var types = this.webhookSubscriptionsService.GetEventTypes();
        return new JsonResult(types, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Returns a specific subscription by its string id.
    /// </summary>
    [HttpGet("{key}")]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Webhook.WebhookSubscriptionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BeasBusiness.Models.Webhook.WebhookSubscriptionDto>> Get([FromRoute] string key)
    {
        var subscription = await this.webhookSubscriptionsService.GetByKeyAsync(key);

        // A missing subscription gives a 404 carrying the requested key as its Id.
        if (subscription == null)
            return RENRIZANotFound("WebhookSubscription", ("Id", key));

        return Ok(subscription);
    }

    /// <summary>
    /// Creates a subscription and returns it with status 201.
    /// </summary>
    [HttpPost]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Webhook.WebhookSubscriptionDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] BeasBusiness.Models.Webhook.WebhookSubscriptionDto dto)
    {
        // Without a UserCode claim the change is attributed to "System".
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        var result = await this.webhookSubscriptionsService.CreateAsync(dto, userCode);

        // 201 is set on the JsonResult directly, so no Location header is added as CreatedAtAction
        // would.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    /// <summary>
    /// Updates a subscription. Use the regenerate-secret action to rotate the secret.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Webhook.WebhookSubscriptionDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put([FromRoute] string key, [FromBody] BeasBusiness.Models.Webhook.WebhookSubscriptionDto dto)
    {
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        // The key comes from the route and is passed next to the body; any id inside the dto is
        // left to the repository to compare or ignore.
        var result = await this.webhookSubscriptionsService.UpdateAsync(key, dto, userCode);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Deletes a subscription.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // The 204 is sent only after the delete finishes; a missing key turns into 404 only if the
        // repository signals it.
        await this.webhookSubscriptionsService.DeleteAsync(key);

        return NoContent();
    }

    /// <summary>
    /// Regenerates the subscription's signing secret and returns the updated subscription.
    /// </summary>
    [HttpPost("{key}/regenerate-secret")]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Webhook.WebhookSubscriptionDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> RegenerateSecret([FromRoute] string key)
    {
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        // The caller is recorded as the one who rotated the secret, and the returned subscription
        // reflects the new secret.
        var result = await this.webhookSubscriptionsService.RegenerateSecretAsync(key, userCode);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Sends a test event to the subscription endpoint and reports the result - the editor's
    /// Test button.
    /// </summary>
    [HttpPost("{key}/ping")]
    [RequirePermission("admin.webhooks", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Webhook.WebhookPingResultDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Ping([FromRoute] string key)
    {
        // The ping's outcome is reported in the body with 200, so a failing endpoint does not by
        // itself make this request fail.
        var result = await this.webhookSubscriptionsService.PingAsync(key);

        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
