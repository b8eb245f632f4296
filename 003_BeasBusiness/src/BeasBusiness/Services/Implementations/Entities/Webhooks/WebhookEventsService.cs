/*
 * Reads webhook events and their delivery attempts as untracked DTO queries, fetches a single
 * event with its payload, and re-queues an event for another attempt. The same
 * WebhookEventMapper.FromDbToDto expression is used in two ways: as a query projection in Get, and
 * as a delegate compiled through ExpressionCompileCache for entities already loaded.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Webhook;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.Webhooks
{
    public class WebhookEventsService(BeasDbContext beasContext) : IWebhookEventsRepository
    {
        /// <summary>
        /// Attempts come back in ascending AttemptNumber, so the first attempt is listed first.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Webhook.WebhookDeliveryDto> GetDeliveries(string eventId) => beasContext.WebhookDeliveries.AsNoTracking().Where(d => d.EventId == eventId).OrderBy(d => d.AttemptNumber).Select(global::BeasBusiness.Mappings.Entities.Webhook.WebhookDeliveryMapper.FromDbToDto);
        public IQueryable<global::BeasBusiness.Models.Webhook.WebhookEventDto> Get() => beasContext.WebhookEvents.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Webhook.WebhookEventMapper.FromDbToDto);
        private readonly BeasDbContext beasContext = beasContext;

        public async Task<WebhookEventDto?> GetByKeyAsync(string id)
        {
            var db = await beasContext.WebhookEvents
                .AsNoTracking()
                .FirstOrDefaultAsync(webhookEvent => webhookEvent.Id == id);

            if (db is null) return null;

            var dto = ExpressionCompileCache.CompileCached<Func<WebhookEventDB, WebhookEventDto>>(WebhookEventMapper.FromDbToDto)(db);
            // The payload is copied onto the mapped DTO explicitly, so this single-event lookup
            // carries it whatever the mapper projects.
            dto.Payload = db.Payload;
            return dto;
        }

        public async Task<WebhookEventDto> RetryAsync(string id)
        {
            // The entity is loaded with tracking so that the status changes below are saved by
            // SaveChangesAsync.
            var dbEntity = await beasContext.WebhookEvents
                .FirstOrDefaultAsync(webhookEvent => webhookEvent.Id == id);

            if (dbEntity is null)
                throw new EntityNotFoundException("WEBHOOK_EVENT", id);

            // "Delivered" is the only status refused; every other status is reset to "Pending".
            if (dbEntity.Status == "Delivered")
                throw new ValidationException("Delivered events cannot be retried.");

            dbEntity.Status = "Pending";
            // The next attempt time is set to the current UTC time instead of any previously
            // scheduled time.
            dbEntity.NextAttemptAt = DateTime.UtcNow;
            await beasContext.SaveChangesAsync();
            return ExpressionCompileCache.CompileCached<Func<WebhookEventDB, WebhookEventDto>>(WebhookEventMapper.FromDbToDto)(dbEntity);
        }
    }
}
