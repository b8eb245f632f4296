/*
 * Reads and re-queues single webhook events. GetByKeyAsync is a read-only, untracked lookup that
 * returns null when the event is missing. RetryAsync loads the event tracked, so that its status
 * and schedule changes are persisted by SaveChangesAsync.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Webhook;
using BeasBusiness.Models.Webhook;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Webhooks
{
    public class WebhookEventsService : IWebhookEventsRepository
    {
        private readonly BeasDbContext beasContext;

        public WebhookEventsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<WebhookEventDto?> GetByKeyAsync(string id)
        {
            var dbEntity = await beasContext.WebhookEvents
                .AsNoTracking()
                .FirstOrDefaultAsync(webhookEvent => webhookEvent.Id == id);

            if (dbEntity == null)
                return null;

            // Payload is copied onto the mapped DTO after mapping, so this lookup returns the
            // stored payload whatever the mapper projects.
            var dto = WebhookEventMapper.FromDbToDto.Compile()(dbEntity);
            dto.Payload = dbEntity.Payload;
            return dto;
        }

        public async Task<WebhookEventDto> RetryAsync(string id)
        {
            // Tracking is kept here because the entity is modified and saved below. A missing id
            // throws KeyNotFoundException instead of returning null.
            var dbEntity = await beasContext.WebhookEvents
                .FirstOrDefaultAsync(webhookEvent => webhookEvent.Id == id)
                ?? throw new KeyNotFoundException($"WebhookEvent with key ({id}) not found.");

            // The comparison with "Delivered" is exact and case-sensitive. Every other status,
            // including failed ones, can be reset.
            if (dbEntity.Status == "Delivered")
                throw new System.ComponentModel.DataAnnotations.ValidationException("Delivered events cannot be retried.");

            // Setting the status to Pending with NextAttemptAt set to now marks the event as due
            // at once. The returned DTO does not get the payload copied onto it.
            dbEntity.Status = "Pending";
            dbEntity.NextAttemptAt = DateTime.UtcNow;
            await beasContext.SaveChangesAsync();

            return WebhookEventMapper.FromDbToDto.Compile()(dbEntity);
        }
    }
}
