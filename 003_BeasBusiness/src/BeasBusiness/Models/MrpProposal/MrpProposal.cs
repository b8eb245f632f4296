using BeasBusiness.Models.ProductionRequest;
using BeasBusiness.Models.PurchaseRequest;
using BeasBusiness.Models.WorkOrder;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.MrpProposal
{
    /// <summary>
    /// The action a proposal row represents.
    /// </summary>
    public static class MrpProposalAction
    {
        /// <summary>Buy.</summary>
        public const string Buy = "B";

        /// <summary>Make.</summary>
        public const string Make = "M";
    }

    /// <summary>
    /// The period an MRP proposal is split by.
    /// </summary>
    public static class MrpSplit
    {
        /// <summary>Split by day.</summary>
        public const string Day = "T";

        /// <summary>Split by week.</summary>
        public const string Week = "W";

        /// <summary>Split by two weeks.</summary>
        public const string TwoWeeks = "2";

        /// <summary>Split by month.</summary>
        public const string Month = "M";
    }

    /// <summary>
    /// The document a MAKE proposal row creates.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<MrpMakeDocument>))]
    public enum MrpMakeDocument
    {
        /// <summary>Create a production request.</summary>
        Request,

        /// <summary>Create a work order.</summary>
        WorkOrder
    }

    /// <summary>
    /// The document a BUY proposal row creates.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<MrpPurchaseDocument>))]
    public enum MrpPurchaseDocument
    {
        /// <summary>Create a purchase request.</summary>
        Request,

        /// <summary>Create a purchase order.</summary>
        PurchaseOrder,

        /// <summary>Create a purchase quotation.</summary>
        Quotation,
    }
}
