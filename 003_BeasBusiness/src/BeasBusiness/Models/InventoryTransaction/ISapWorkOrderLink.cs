using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.ProductionRequest;
using BeasBusiness.Models.PurchaseRequest;

namespace BeasBusiness.Models.InventoryTransaction
{
    /// <summary>
    /// Work-order linking fields of an inventory transaction.
    /// </summary>
    public interface ISapWorkOrderLink
    {
        /// <summary>The work order of an issue/receipt.</summary>
        int? U_belnrid { get; set; }

        /// <summary>The work-order position of an issue/receipt.</summary>
        int? U_belposid { get; set; }

        /// <summary>The position of an issue/receipt.</summary>
        int? U_posid { get; set; }

        /// <summary>The beas work order.</summary>
        int? U_beas_belnrid { get; set; }

        /// <summary>The beas work-order position.</summary>
        int? U_beas_belposid { get; set; }

        /// <summary>The beas position.</summary>
        int? U_beas_posid { get; set; }
    }
}
