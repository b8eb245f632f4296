using System;

namespace BeasBusiness.Models.Webhook
{
    /// <summary>
    /// Webhook subscription: connection config (url, secret, eventTypes), audit info and state.
    /// </summary>
    public class WebhookSubscriptionDto
    {
        /// <summary>
        /// String members start empty rather than null; only Description and Modified are nullable.
        /// </summary>
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Url { get; set; } = "";
        public string Secret { get; set; } = "";
        public string? Description { get; set; }
        /// <summary>
        /// Subscribed event types.
        /// </summary>
        public string EventTypes { get; set; } = "";
        public string CreatedBy { get; set; } = "";
        public bool Active { get; set; }
        /// <summary>
        /// Defaults to DateTime.MinValue when unset, unlike Modified, which can stay null.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public DateTime? Modified { get; set; }
    }
}
