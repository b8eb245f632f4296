/*
 * Projects stored webhook delivery rows into DTOs as an expression tree, so a query provider can
 * translate the mapping instead of running it in memory.
 */
using BeasBusiness.Models.Webhook;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Webhook
{
    internal static class WebhookDeliveryMapper
    {
        /// <summary>
        /// Only a stored Success value of exactly 1 becomes true; 0 or any other number reads as
        /// false.
        /// </summary>
        public static readonly Expression<Func<WebhookDeliveryDB, WebhookDeliveryDto>> FromDbToDto = db => new WebhookDeliveryDto
        {
            Id = db.Id,
            EventId = db.EventId,
            AttemptNumber = db.AttemptNumber,
            RequestedAt = db.RequestedAt,
            StatusCode = db.StatusCode,
            DurationMs = db.DurationMs,
            Error = db.Error,
            Success = db.Success == 1
        };
    }
}
