/*
 * Manages webhook subscriptions: untracked DTO queries, create, update, delete, secret
 * regeneration, a test ping and the catalog of event types. Create and update map the DTO to a
 * domain object and run its Validate with the AllowHttp and AllowPrivateNetwork settings and the
 * entity registry before anything is written. Secrets are 32 random bytes in lowercase hex. Only
 * create and regeneration explicitly put the stored secret on the returned DTO. Ping serializes a
 * "ping" envelope with the outbox payload options, sends it directly through WebhookSender and
 * saves nothing.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Webhook;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;

namespace BeasBusiness.Services.Implementations.Entities.Webhooks
{
    public partial class WebhookSubscriptionsService(BeasDbContext beasContext, WebhookSender sender,
        IOptions<WebhookSettings> settings, IWebhookEntityRegistry entityRegistry) : IWebhookSubscriptionsRepository
    {
        public IQueryable<global::BeasBusiness.Models.Webhook.WebhookSubscriptionDto> Get() => beasContext.WebhookSubscriptions.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Webhook.WebhookSubscriptionMapper.FromDbToDto);
        private readonly BeasDbContext beasContext = beasContext;
        private readonly WebhookSender sender = sender;
        private readonly WebhookSettings settings = settings.Value;
        private readonly IWebhookEntityRegistry entityRegistry = entityRegistry;

        public Task<WebhookSubscriptionDto?> GetByKeyAsync(string id)
        {
            // A missing id returns null here, whereas update, delete, regenerate and ping throw
            // EntityNotFoundException.
            return Get().FirstOrDefaultAsync(subscription => subscription.Id == id);
        }

        public async Task<WebhookSubscriptionDto> CreateAsync(WebhookSubscriptionDto dto, string currentUser)
        {
            // A blank secret, or the mask "********", is replaced by a generated one, so a masked
            // value sent back by a client is never stored as the secret.
            var secret = string.IsNullOrWhiteSpace(dto.Secret) || dto.Secret == "********"
                ? GenerateSecret() : dto.Secret;
            var domain = WebhookSubscriptionMapper.FromDtoToDomain(dto, secret);
            // Validation runs before the entity is built or added to the context.
            domain.Validate(settings.AllowHttp, settings.AllowPrivateNetwork, entityRegistry);

            var dbEntity = new WebhookSubscriptionDB
            {
                Id = Guid.NewGuid().ToString(),
                Name = domain.Name.Trim(),
                Description = domain.Description,
                Url = domain.Url,
                Secret = domain.Secret,
                EventTypes = domain.EventTypes,
                Active = domain.Active == false ? 0 : 1,
                CreatedBy = currentUser,
                CreatedAt = DateTime.UtcNow
            };

            beasContext.WebhookSubscriptions.Add(dbEntity);
            await beasContext.SaveChangesAsync();
            var created = ExpressionCompileCache.CompileCached<Func<WebhookSubscriptionDB, WebhookSubscriptionDto>>(WebhookSubscriptionMapper.FromDbToDto)(dbEntity);
            // The stored secret is set on the returned DTO explicitly, so the caller receives it
            // right after creation.
            created.Secret = dbEntity.Secret;
            return created;
        }

        public async Task<WebhookSubscriptionDto> UpdateAsync(string id, WebhookSubscriptionDto dto, string currentUser)
        {
            var dbEntity = await beasContext.WebhookSubscriptions
                .FirstOrDefaultAsync(subscription => subscription.Id == id);

            if (dbEntity is null)
                throw new EntityNotFoundException("WEBHOOK_SUBSCRIPTION", id);

            // The stored secret is passed into the domain object, and the assignments below never
            // touch Secret, so an update leaves the secret unchanged; RegenerateSecretAsync is the
            // path that changes it.
            var domain = WebhookSubscriptionMapper.FromDtoToDomain(dto, dbEntity.Secret);
            domain.Validate(settings.AllowHttp, settings.AllowPrivateNetwork, entityRegistry);

            // CreatedBy and CreatedAt are kept; only Modified records this change.
            dbEntity.Name = domain.Name.Trim();
            dbEntity.Description = domain.Description;
            dbEntity.Url = domain.Url;
            dbEntity.EventTypes = domain.EventTypes;
            dbEntity.Active = domain.Active == false ? 0 : 1;
            dbEntity.Modified = DateTime.UtcNow;
            await beasContext.SaveChangesAsync();
            return ExpressionCompileCache.CompileCached<Func<WebhookSubscriptionDB, WebhookSubscriptionDto>>(WebhookSubscriptionMapper.FromDbToDto)(dbEntity);
        }

        public async Task DeleteAsync(string id)
        {
            var dbEntity = await beasContext.WebhookSubscriptions
                .FirstOrDefaultAsync(subscription => subscription.Id == id);

            if (dbEntity is null)
                throw new EntityNotFoundException("WEBHOOK_SUBSCRIPTION", id);

            beasContext.WebhookSubscriptions.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        public async Task<WebhookSubscriptionDto> RegenerateSecretAsync(string id, string currentUser)
        {
            var dbEntity = await beasContext.WebhookSubscriptions
                .FirstOrDefaultAsync(subscription => subscription.Id == id);

            if (dbEntity is null)
                throw new EntityNotFoundException("WEBHOOK_SUBSCRIPTION", id);

            // The new secret replaces the old one as soon as the save completes.
            dbEntity.Secret = GenerateSecret();
            dbEntity.Modified = DateTime.UtcNow;
            await beasContext.SaveChangesAsync();

            var dto = ExpressionCompileCache.CompileCached<Func<WebhookSubscriptionDB, WebhookSubscriptionDto>>(WebhookSubscriptionMapper.FromDbToDto)(dbEntity);
            dto.Secret = dbEntity.Secret;
            return dto;
        }

        public async Task<WebhookPingResultDto> PingAsync(string id)
        {
            // The entity is read untracked because ping only reads the URL and secret.
            var dbEntity = await beasContext.WebhookSubscriptions
                .AsNoTracking()
                .FirstOrDefaultAsync(subscription => subscription.Id == id);

            if (dbEntity is null)
                throw new EntityNotFoundException("WEBHOOK_SUBSCRIPTION", id);

            // Each ping gets a new event id that is not stored anywhere.
            var eventId = Guid.NewGuid().ToString();
            // The envelope's data is an empty object, so the receiver gets an empty JSON object as
            // the data.
            var envelope = new WebhookEnvelope(eventId, "ping", DateTime.UtcNow, new { });
            var payloadJson = global::System.Text.Json.JsonSerializer.Serialize(envelope,
                WebhookOutboxWriter.PayloadJsonOptions);

            // The request is sent with CancellationToken.None.
            var result = await sender.SendAsync(dbEntity.Url, dbEntity.Secret, "ping", eventId,
                payloadJson, CancellationToken.None);

            // The sender's outcome is copied into the result DTO as Success, StatusCode,
            // DurationMs and Error.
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
            // 32 bytes from the cryptographic RNG become a 64-character lowercase hex string.
            var bytes = RandomNumberGenerator.GetBytes(32);
            return Convert.ToHexStringLower(bytes);
        }
    }
}
