/*
 * Projects stored webhook event rows into DTOs as an expression tree, copying the delivery state
 * and timing fields that the event row holds.
 */
using BeasBusiness.Models.Webhook;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Webhook
{
    internal static class WebhookEventMapper
    {
        /// <summary>
        /// Payload is fixed to null, so a DTO built through this projection never carries the event
        /// body, even when the row has one.
        /// </summary>
        public static readonly Expression<Func<WebhookEventDB, WebhookEventDto>> FromDbToDto = db => new WebhookEventDto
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
