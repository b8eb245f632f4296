/*
 * Maps webhook delivery rows to DTOs as an expression tree, copying fields directly and turning
 * the numeric success flag into a bool.
 */
using BeasBusiness.Models.Webhook;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Webhook
{
    internal static class WebhookDeliveryMapper
    {
        /// <summary>
        /// Success is true only when the stored value is exactly 1; any other number gives false.
        /// </summary>
        public static readonly Expression<Func<WebhookDeliveryDB, WebhookDeliveryDto>> FromDbToDto =
            db => new WebhookDeliveryDto
            {
                Id = db.Id,
                EventId = db.EventId,
                AttemptNumber = db.AttemptNumber,
                RequestedAt = db.RequestedAt,
                StatusCode = db.StatusCode,
                DurationMs = db.DurationMs,
                Error = db.Error,
                //Convertimos a bool
                Success = db.Success == 1,
            };
    }
}
