namespace BeasBusiness.Models.Webhook
{
    /// <summary>
    /// Webhook event status values.
    /// </summary>
    public static class WebhookEventStatus
    {
        /// <summary>Not yet delivered.</summary>
        public const string Pending = "Pending";

        /// <summary>Delivered successfully.</summary>
        public const string Delivered = "Delivered";

        /// <summary>Delivery given up; no automatic resend.</summary>
        public const string DeadLetter = "DeadLetter";
    }
}
