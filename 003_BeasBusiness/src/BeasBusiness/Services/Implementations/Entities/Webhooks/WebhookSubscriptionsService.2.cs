/*
 * Manages webhook subscriptions: create, update, delete, secret regeneration, test pings and the
 * event-type catalog. Create and update map the DTO into a domain object and validate it against
 * the configured HTTP, private-network and entity-registry settings before writing the database
 * row. The secret is returned in plain form only by create and regenerate. Update keeps the stored
 * secret. Ping sends a signed test envelope directly through WebhookSender, without storing an
 * event.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Webhook;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;

namespace BeasBusiness.Services.Implementations.Entities.Webhooks
{
    public partial class WebhookSubscriptionsService : IWebhookSubscriptionsRepository
    {
        private readonly BeasDbContext beasContext;
        private readonly WebhookSender sender;
        private readonly WebhookSettings settings;
        private readonly IWebhookEntityRegistry entityRegistry;

        public WebhookSubscriptionsService(
            BeasDbContext beasContext,
            WebhookSender sender,
            IOptions<WebhookSettings> settings,
            IWebhookEntityRegistry entityRegistry)
        {
            this.beasContext = beasContext;
            this.sender = sender;
            // Options are read once at construction, so later configuration changes do not reach
            // this instance.
            this.settings = settings.Value;
            this.entityRegistry = entityRegistry;
        }

        public Task<WebhookSubscriptionDto?> GetByKeyAsync(string id) => Get().FirstOrDefaultAsync(subscription => subscription.Id == id);

        public async Task<WebhookSubscriptionDto> CreateAsync(WebhookSubscriptionDto dto, string currentUser)
        {
            // A blank secret, or the masked placeholder "********", produces a fresh random
            // secret. Any other value is used exactly as supplied.
            var secret = string.IsNullOrWhiteSpace(dto.Secret) || dto.Secret == "********"
                ? GenerateSecret()
                : dto.Secret;

            var domain = WebhookSubscriptionMapper.FromDtoToDomain(dto, secret);
            // Validation runs on the domain object before any entity is created, so input that
            // fails it is never saved.
            domain.Validate(settings.AllowHttp, settings.AllowPrivateNetwork, entityRegistry);

            var dbEntity = new WebhookSubscriptionDB
            {
                Id = Guid.NewGuid().ToString(),
                Name = domain.Name!.Trim(),
                Description = domain.Description,
                Url = domain.Url!,
                Secret = domain.Secret!,
                EventTypes = domain.EventTypes,
                Active = domain.Active != false ? 1 : 0,
                CreatedBy = currentUser,
                CreatedAt = DateTime.UtcNow
            };

            beasContext.WebhookSubscriptions.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            var result = WebhookSubscriptionMapper.FromDbToDto.Compile()(dbEntity);
            // The secret is copied onto the result after mapping, so the caller receives it in
            // this response.
            result.Secret = dbEntity.Secret;
            return result;
        }

        public async Task<WebhookSubscriptionDto> UpdateAsync(string id, WebhookSubscriptionDto dto, string currentUser)
        {
            var dbEntity = await beasContext.WebhookSubscriptions
                .FirstOrDefaultAsync(subscription => subscription.Id == id)
                ?? throw new KeyNotFoundException($"WebhookSubscription with key ({id}) not found.");

            // The stored secret is passed in and never written back, so any secret in the DTO is
            // ignored during update. Use RegenerateSecretAsync to change it.
            var domain = WebhookSubscriptionMapper.FromDtoToDomain(dto, dbEntity.Secret);
            domain.Validate(settings.AllowHttp, settings.AllowPrivateNetwork, entityRegistry);

            dbEntity.Name = domain.Name!.Trim();
            dbEntity.Description = domain.Description;
            dbEntity.Url = domain.Url!;
            dbEntity.EventTypes = domain.EventTypes;
            dbEntity.Active = domain.Active != false ? 1 : 0;
            dbEntity.Modified = DateTime.UtcNow;
            await beasContext.SaveChangesAsync();

            // Unlike create, the updated DTO does not have the secret copied onto it.
            return WebhookSubscriptionMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task DeleteAsync(string id)
        {
            var dbEntity = await beasContext.WebhookSubscriptions
                .FirstOrDefaultAsync(subscription => subscription.Id == id)
                ?? throw new KeyNotFoundException($"WebhookSubscription with key ({id}) not found.");

            beasContext.WebhookSubscriptions.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        public async Task<WebhookSubscriptionDto> RegenerateSecretAsync(string id, string currentUser)
        {
            var dbEntity = await beasContext.WebhookSubscriptions
                .FirstOrDefaultAsync(subscription => subscription.Id == id)
                ?? throw new KeyNotFoundException($"WebhookSubscription with key ({id}) not found.");

            // The old secret is replaced straight away. Receivers must switch to the returned
            // value to verify anything signed after the save.
            dbEntity.Secret = GenerateSecret();
            dbEntity.Modified = DateTime.UtcNow;
            await beasContext.SaveChangesAsync();

            var result = WebhookSubscriptionMapper.FromDbToDto.Compile()(dbEntity);
            result.Secret = dbEntity.Secret;
            return result;
        }

        public async Task<WebhookPingResultDto> PingAsync(string id)
        {
            var subscription = await beasContext.WebhookSubscriptions
                .AsNoTracking()
                .FirstOrDefaultAsync(subscription => subscription.Id == id)
                ?? throw new KeyNotFoundException($"WebhookSubscription with key ({id}) not found.");

            // The envelope id is sent as the event id and embedded in the payload. The data object
            // is empty, and the serializer options match the ones used for outbox payloads.
            var envelopeId = Guid.NewGuid().ToString();
            var payload = System.Text.Json.JsonSerializer.Serialize(
                new WebhookEnvelope(envelopeId, "ping", DateTime.UtcNow, new { }),
                WebhookOutboxWriter.PayloadJsonOptions);

            // The delivery result is passed back to the caller without being persisted.
            // CancellationToken.None means the ping cannot be cancelled from this method.
            var result = await sender.SendAsync(subscription.Url, subscription.Secret, "ping", envelopeId, payload, CancellationToken.None);
            return new WebhookPingResultDto
            {
                Success = result.Success,
                StatusCode = result.StatusCode,
                DurationMs = result.DurationMs,
                Error = result.Error
            };
        }

        public IReadOnlyList<string> GetEventTypes() => entityRegistry.GetCatalog();

        private static string GenerateSecret()
        {
            // 32 random bytes give a 64-character lowercase hexadecimal secret.
            var bytes = RandomNumberGenerator.GetBytes(32);
            return Convert.ToHexStringLower(bytes);
        }
    }
}
