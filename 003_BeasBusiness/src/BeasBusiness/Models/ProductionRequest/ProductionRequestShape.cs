using System.Text.Json.Serialization;

namespace BeasBusiness.Models.ProductionRequest
{
    /// <summary>
    /// How selected production requests are turned into produced orders.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<ProductionRequestShape>))]
    public enum ProductionRequestShape
    {
        /// <summary>Default: one order per request.</summary>
        Single,

        /// <summary>Several requests grouped under one collective order.</summary>
        Collective,

        /// <summary>Several requests consolidated into one produced order, quantity summed.</summary>
        Merge
    }
}
