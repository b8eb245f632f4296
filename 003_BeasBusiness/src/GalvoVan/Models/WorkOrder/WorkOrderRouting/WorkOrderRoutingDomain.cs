/*
 * Holds the editable values of one routing line and checks them in one place. Callers set the
 * properties and then call Validate, since nothing runs the checks automatically. Validate gathers
 * every failed rule into a list and throws one ValidationException whose message joins them all,
 * or returns normally when every rule passes. It checks only string lengths, a positive DocEntry,
 * a non-negative LineNumber and the presence of OperationCode and ResourceId. Numbers, dates,
 * booleans and the remaining strings are accepted as they are.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting;

internal class WorkOrderRoutingDomain
{
    public int DocEntry { get; set; }

    public int LineNumber { get; set; }

    public int PosId { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// Closed is a bool, while Active, Bde, Booked and Provided are strings limited to one
    /// character in Validate.
    /// </summary>
    public bool Closed { get; set; }

    public string? Active { get; set; }

    public string? Bde { get; set; }

    /// <summary>
    /// The date pairs are never compared, so an EndDate earlier than StartDate passes Validate.
    /// </summary>
    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public DateTime? TotalStartDate { get; set; }

    public DateTime? TotalEndDate { get; set; }

    public DateTime? WaitStartDate { get; set; }

    public DateTime? WaitEndDate { get; set; }

    public DateTime? TransferStartDate { get; set; }

    public DateTime? TransferEndDate { get; set; }

    public string? Booked { get; set; }

    public string? Provided { get; set; }

    public string? ResourceId { get; set; }

    public decimal? PlannedSetupTime { get; set; }

    public decimal? PlannedRunTime { get; set; }

    public decimal? HandlingTime { get; set; }

    public decimal? TeardownTime { get; set; }

    public decimal? Utilization { get; set; }

    public decimal? OperationCount { get; set; }

    public decimal? QuantityPer { get; set; }

    public int? TimePerQuantity { get; set; }

    public int? ColorId { get; set; }

    public string? BitmapName { get; set; }

    public string? PositionText { get; set; }

    public string? ThTimeTypeId { get; set; }

    public string? TnTimeTypeId { get; set; }

    public string? TrTimeTypeId { get; set; }

    public string? TimeTypeId { get; set; }

    public string? PTimeTypeId { get; set; }

    public string? OperationCode { get; set; }

    public decimal? OverlapLimit { get; set; }

    public decimal? ScrapFixedQty { get; set; }

    public decimal? ScrapPercent { get; set; }

    public decimal? LotSize { get; set; }

    public decimal? PartialLotSize { get; set; }

    public string? QualityControlId { get; set; }

    public decimal? ConfirmFactor { get; set; }

    public string? ConfirmInUnits { get; set; }

    public string? MultiMachineAllocation { get; set; }

    public decimal? MultiMachineAllocationQty { get; set; }

    public decimal? SetupTime2 { get; set; }

    public string? PersonId { get; set; }

    public int? ProjectUid { get; set; }

    public int? StartDateFixed { get; set; }

    public DateTime? MilestoneDate { get; set; }

    public string? Milestone { get; set; }

    /// <summary>
    /// This is an int? here, but WorkOrderRoutingDto declares ResourceOptimization as bool, so the
    /// value cannot be copied between the two by plain assignment.
    /// </summary>
    public int? ResourceOptimization { get; set; }

    public int? CostExtended { get; set; }

    public string? CostCenterId { get; set; }

    public string? Instructions { get; set; }

    /// <summary>
    /// These three flags default to false when unset, and Validate does not check them.
    /// </summary>
    public bool LoginBlock { get; set; }

    public bool BlockClosingWithLessQty { get; set; }

    public bool InvisibleInPostCalculation { get; set; }

    public int? SlaveOpBelongsToMaster { get; set; }

    public string? VendorCode { get; set; }

    public string? SubcontractItemCode { get; set; }

    public decimal? SubcontractPrice { get; set; }

    public decimal? SubcontractPricePer { get; set; }

    public decimal? SubcontractMinPrice { get; set; }

    public decimal? SubcontractTransportPrice { get; set; }

    public int? SubcontractTransportPriceType { get; set; }

    public string? SubcontractCurrency { get; set; }

    public string? UDF1 { get; set; }

    public string? UDF2 { get; set; }

    public string? UDF3 { get; set; }

    public string? UDF4 { get; set; }

    public string? UDF5 { get; set; }

    public string? UDF6 { get; set; }

    public string? UDF7 { get; set; }

    public string? UDF8 { get; set; }

    public string? UDF9 { get; set; }

    public string? UDF10 { get; set; }

    public string? UDF11 { get; set; }

    public string? UDF12 { get; set; }

    public string? UDF13 { get; set; }

    public string? UDF14 { get; set; }

    public string? UDF15 { get; set; }

    public string? PurchaseOrderWarehouse { get; set; }

    /// <summary>
    /// Every rule runs even after an earlier one fails, so one call reports all problems in check
    /// order. For example, take DocEntry 0, ResourceId null and OperationCode "OP". The first check
    /// adds "DocEntry is required.", and the length checks skip the null. The closing presence
    /// check then adds "ResourceId is required.", and the thrown message reads "DocEntry is
    /// required. ResourceId is required."
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        // This also catches a DocEntry left at the int default of 0. PosId has no check at all.
        if (DocEntry <= 0) errors.Add("DocEntry is required.");

        // Zero is allowed; only negative line numbers fail.
        if (LineNumber < 0) errors.Add("LineNumber must not be negative.");

        // Null and the empty string pass these one-character checks, while "YN" fails.
        if (Active != null && Active.Length > 1) errors.Add("Active must not exceed 1 character.");

        if (Bde != null && Bde.Length > 1) errors.Add("Bde must not exceed 1 character.");

        if (Booked != null && Booked.Length > 1) errors.Add("Booked must not exceed 1 character.");

        if (Provided != null && Provided.Length > 1) errors.Add("Provided must not exceed 1 character.");

        // Each length rule skips null, and an empty or blank string passes it. A 25-character
        // ResourceId fails here, while one made of three spaces passes here and fails only the
        // presence check at the end.
        if (ResourceId != null && ResourceId.Length > 20)
            errors.Add("ResourceId must not exceed 20 characters.");

        if (BitmapName != null && BitmapName.Length > 100)
            errors.Add("BitmapName must not exceed 100 characters.");

        if (PositionText != null && PositionText.Length > 254)
            errors.Add("PositionText must not exceed 254 characters.");

        // A string of 21 spaces fails both this check and the later presence check, so
        // OperationCode then gets two messages.
        if (OperationCode != null && OperationCode.Length > 20)
            errors.Add("OperationCode must not exceed 20 characters.");

        if (QualityControlId != null && QualityControlId.Length > 50)
            errors.Add("QualityControlId must not exceed 50 characters.");

        if (ConfirmInUnits != null && ConfirmInUnits.Length > 20)
            errors.Add("ConfirmInUnits must not exceed 20 characters.");

        if (MultiMachineAllocation != null && MultiMachineAllocation.Length > 1)
            errors.Add("MultiMachineAllocation must not exceed 1 character.");

        if (PersonId != null && PersonId.Length > 20)
            errors.Add("PersonId must not exceed 20 characters.");

        if (Milestone != null && Milestone.Length > 20)
            errors.Add("Milestone must not exceed 20 characters.");

        // PTimeTypeId is the only time type id with a limit; ThTimeTypeId, TnTimeTypeId,
        // TrTimeTypeId and TimeTypeId are not checked.
        if (PTimeTypeId != null && PTimeTypeId.Length > 20)
            errors.Add("PTimeTypeId must not exceed 20 characters.");

        if (VendorCode != null && VendorCode.Length > 30)
            errors.Add("VendorCode must not exceed 30 characters.");

        if (SubcontractItemCode != null && SubcontractItemCode.Length > 50)
            errors.Add("SubcontractItemCode must not exceed 50 characters.");

        // At 6 characters, this is the tightest limit here apart from the one-character flags.
        if (SubcontractCurrency != null && SubcontractCurrency.Length > 6)
            errors.Add("SubcontractCurrency must not exceed 6 characters.");

        // UDF1 to UDF15 share the same 100-character limit, and each failure is reported under its
        // own name.
        if (UDF1 != null && UDF1.Length > 100)
            errors.Add("UDF1 must not exceed 100 characters.");

        if (UDF2 != null && UDF2.Length > 100)
            errors.Add("UDF2 must not exceed 100 characters.");

        if (UDF3 != null && UDF3.Length > 100)
            errors.Add("UDF3 must not exceed 100 characters.");

        if (UDF4 != null && UDF4.Length > 100)
            errors.Add("UDF4 must not exceed 100 characters.");

        if (UDF5 != null && UDF5.Length > 100)
            errors.Add("UDF5 must not exceed 100 characters.");

        if (UDF6 != null && UDF6.Length > 100)
            errors.Add("UDF6 must not exceed 100 characters.");

        if (UDF7 != null && UDF7.Length > 100)
            errors.Add("UDF7 must not exceed 100 characters.");

        if (UDF8 != null && UDF8.Length > 100)
            errors.Add("UDF8 must not exceed 100 characters.");

        if (UDF9 != null && UDF9.Length > 100)
            errors.Add("UDF9 must not exceed 100 characters.");

        if (UDF10 != null && UDF10.Length > 100)
            errors.Add("UDF10 must not exceed 100 characters.");

        if (UDF11 != null && UDF11.Length > 100)
            errors.Add("UDF11 must not exceed 100 characters.");

        if (UDF12 != null && UDF12.Length > 100)
            errors.Add("UDF12 must not exceed 100 characters.");

        if (UDF13 != null && UDF13.Length > 100)
            errors.Add("UDF13 must not exceed 100 characters.");

        if (UDF14 != null && UDF14.Length > 100)
            errors.Add("UDF14 must not exceed 100 characters.");

        if (UDF15 != null && UDF15.Length > 100)
            errors.Add("UDF15 must not exceed 100 characters.");

        if (PurchaseOrderWarehouse != null && PurchaseOrderWarehouse.Length > 20)
            errors.Add("PurchaseOrderWarehouse must not exceed 20 characters.");

        // Presence is checked after all length rules, so these messages come last. Null, empty and
        // whitespace-only values all fail.
        if (string.IsNullOrWhiteSpace(OperationCode))
            errors.Add("OperationCode is required.");

        if (string.IsNullOrWhiteSpace(ResourceId))
            errors.Add("ResourceId is required.");

        // Each message ends with a period, and single spaces join them into one exception message.
        // The fully qualified name selects the DataAnnotations ValidationException.
        if (errors.Count > 0)
            throw new global::System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));
    }
}
