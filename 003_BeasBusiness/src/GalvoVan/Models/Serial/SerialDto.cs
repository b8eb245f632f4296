using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Serial;

/// <summary>
/// Serial-number catalog entry (joined with its item master data) — one serial number with
/// its dates and reference data.
/// </summary>
public class SerialDto
{
    /// <summary>SAP internal key (AbsEntry).</summary>
    public required int AbsEntry { get; set; }

    /// <summary>Item number (ItemCode).</summary>
    public required string ItemCode { get; set; }

    /// <summary>Item name (ItemName).</summary>
    public string? ItemName { get; set; }

    /// <summary>Serial number (DistNumber).</summary>
    public required string DistNumber { get; set; }

    /// <summary>System serial number (SysNumber).</summary>
    public int SysNumber { get; set; }

    /// <summary>Status.</summary>
    public string? Status { get; set; }

    /// <summary>Version.</summary>
    [StringLength(20)]
    public string? Version { get; set; }

    /// <summary>Manufacturer's serial number (MnfSerial).</summary>
    [StringLength(36)]
    public string? ManufacturerSerial { get; set; }

    /// <summary>Lot number (LotNumber).</summary>
    [StringLength(36)]
    public string? LotNumber { get; set; }

    /// <summary>Location.</summary>
    [StringLength(100)]
    public string? Location { get; set; }

    /// <summary>Notes.</summary>
    public string? Notes { get; set; }

    /// <summary>Admission date (InDate).</summary>
    public DateTime? AdmissionDate { get; set; }

    /// <summary>Manufacturing date (MnfDate).</summary>
    public DateTime? ManufacturingDate { get; set; }

    /// <summary>Expiration date (ExpDate).</summary>
    public DateTime? ExpirationDate { get; set; }

    /// <summary>Guarantee start date (GrntStart).</summary>
    public DateTime? GuaranteeStart { get; set; }

    /// <summary>Guarantee expiration (GrntExp).</summary>
    public DateTime? GuaranteeEnd { get; set; }

    /// <summary>Create date.</summary>
    public DateTime? CreateDate { get; set; }
}

/// <summary>
/// Serial number with its current stock by warehouse (joined with item master
/// data and bin locations).
/// </summary>
public class SerialStockDto
{
    /// <summary>SAP internal key (AbsEntry).</summary>
    public required int AbsEntry { get; set; }

    /// <summary>Warehouse code.</summary>
    public required string WhsCode { get; set; }

    /// <summary>Warehouse name.</summary>
    public string? WhsName { get; set; }

    /// <summary>Item number (ItemCode).</summary>
    public required string ItemCode { get; set; }

    /// <summary>Item name (ItemName).</summary>
    public string? ItemName { get; set; }

    /// <summary>Version.</summary>
    public string? Version { get; set; }

    /// <summary>Serial number (DistNumber).</summary>
    public required string DistNumber { get; set; }

    /// <summary>System serial number (SysNumber).</summary>
    public int SysNumber { get; set; }

    /// <summary>Manufacturer's serial number (MnfSerial).</summary>
    public string? MnfSerial { get; set; }

    /// <summary>Lot number (LotNumber).</summary>
    public string? LotNumber { get; set; }

    /// <summary>Quantity.</summary>
    public decimal Quantity { get; set; }

    /// <summary>Unit of measure (InventoryUoM).</summary>
    public string? InventoryUoM { get; set; }

    /// <summary>Reserved quantity (Reserved).</summary>
    public decimal Reserved { get; set; }

    /// <summary>Status.</summary>
    public string? Status { get; set; }

    /// <summary>Admission date (InDate).</summary>
    public DateTime? InDate { get; set; }

    /// <summary>Expiration date (ExpDate).</summary>
    public DateTime? ExpDate { get; set; }

    /// <summary>Manufacturing date (MnfDate).</summary>
    public DateTime? MnfDate { get; set; }

    /// <summary>Guarantee start date (GrntStart).</summary>
    public DateTime? GrntStart { get; set; }

    /// <summary>Guarantee expiration (GrntExp).</summary>
    public DateTime? GrntExp { get; set; }

    /// <summary>Location (free typed).</summary>
    public string? Location { get; set; }

    /// <summary>Warehouse bin (location within the warehouse).</summary>
    public  string? WarehouseLocation { get; set; }

    /// <summary>Notes.</summary>
    public string? Notes { get; set; }

    /// <summary>Drawing number (DrawingNr).</summary>
    public string? DrawingNumber { get; set; }
}

/// <summary>
/// One warehouse of a serial number with its total quantity.
/// </summary>
public class SerialWarehouseDto
{
    /// <summary>Warehouse code.</summary>
    public string WhsCode { get; set; } = "";

    /// <summary>Warehouse name.</summary>
    public string? WhsName { get; set; }

    /// <summary>Quantity.</summary>
    public decimal Quantity { get; set; }

    /// <summary>Unit of measure (InventoryUoM).</summary>
    public string? InventoryUoM { get; set; }
}
