using BeasBusiness.Models.Item;

namespace BeasBusiness.Models.InventoryTransaction
{
    /// <summary>
    /// A SAP document body that carries the beas origin stamp.
    /// </summary>
    public interface ISapBeasOriginStamp
    {
        /// <summary>The beas release/version of the app that wrote the document.</summary>
        string? U_beas_version { get; set; }

        /// <summary>The beas station name.</summary>
        string? U_beas_station { get; set; }

        /// <summary>The origin type code.</summary>
        string? U_beas_type { get; set; }

        /// <summary>The origin application code.</summary>
        string? U_beas_apporigin { get; set; }

        /// <summary>The origin application sub-code.</summary>
        string? U_beas_apporigin2 { get; set; }
    }
}
