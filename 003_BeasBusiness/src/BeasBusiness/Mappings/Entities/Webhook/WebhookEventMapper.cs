/*
 * Maps webhook event rows to DTOs as an expression tree for query projection, copying identity,
 * status and timing fields while leaving the payload unset.
 */
using BeasBusiness.Models.Webhook;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Webhook
{
    internal static class WebhookEventMapper
    {
        /// <summary>
        /// Payload is set to null in every result of this projection.
        /// </summary>
        public static readonly Expression<Func<WebhookEventDB, WebhookEventDto>> FromDbToDto =
            db => new WebhookEventDto
            {
                Id = db.Id,
                SubscriptionId = db.SubscriptionId,
                EventType = db.EventType,
                EntityKey = db.EntityKey,
                Payload = null,
                Status = db.Status,
                Attempts = db.Attempts,
                NextAttemptAt = db.NextAttemptAt,
                CreatedAt = db.CreatedAt,
                DeliveredAt = db.DeliveredAt
            };
    }
}
