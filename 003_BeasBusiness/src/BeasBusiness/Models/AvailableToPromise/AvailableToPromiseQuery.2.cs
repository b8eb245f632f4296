/*
 * Holds the inputs of an available-to-promise lookup; its strings default to empty, and Quantity
 * defaults to 1 rather than 0.
 */
namespace BeasBusiness.Models.AvailableToPromise
{
    public class AvailableToPromiseQuery
    {
        public string ItemCode { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public decimal Quantity { get; set; } = 1;
        public string Warehouse { get; set; } = string.Empty;
        public string Variant { get; set; } = string.Empty;
    }
}
