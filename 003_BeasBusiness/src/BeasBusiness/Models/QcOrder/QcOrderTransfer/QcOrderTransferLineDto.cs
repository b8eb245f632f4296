/*
 * Describes one stock line a transfer may move: item and batch or serial identity, source and
 * target location, quantities, and the rule behind the target.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferLineDto
{
    public string ItemCode { get; set; } = "";
    /// <summary>
    /// String members start as an empty string, while SysNumber, Version, Unit and Price are
    /// nullable.
    /// </summary>
    public int LineNum { get; set; }
    public int? SysNumber { get; set; }
    public string DistNumber { get; set; } = "";
    public string FromWarehouse { get; set; } = "";
    public string FromBinCode { get; set; } = "";
    public string FromRfid { get; set; } = "";
    public string ToRfid { get; set; } = "";
    public bool BatchManaged { get; set; }
    public bool SerialManaged { get; set; }
    public string? Version { get; set; }
    public string? Unit { get; set; }
    public decimal Quantity { get; set; }
    public decimal? Price { get; set; }
    /// <summary>
    /// GoodQuantity, RejectedQuantity, TotalQuantity, OnHand and OpenQuantity are independent
    /// decimals; nothing in this class derives one from another.
    /// </summary>
    public decimal GoodQuantity { get; set; }
    public decimal RejectedQuantity { get; set; }
    public decimal TotalQuantity { get; set; }
    public decimal OnHand  { get; set; }
    public decimal OpenQuantity  { get; set; }
    public string ToWarehouse { get; set; } = "";
    public string ToBinCode { get; set; } = "";

    /// <summary>
    /// RuleId, RuleCode and RuleType match the members of the same names in
    /// QcOrderWarehouseProposalDto, and RuleDescription corresponds to its Description.
    /// </summary>
    public string RuleId { get; set; } = "";
    public string RuleCode { get; set; } = "";
    public string RuleType { get; set; } = "";
    public string RuleDescription { get; set; } = "";
}
