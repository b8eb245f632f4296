/*
 * Converts tool records between the database row, the transfer object and the domain object.
 * FromDbToDto reads a ToolDB row into a ToolDto and normalizes codes and flags along the way.
 * FromDtoToDomain builds a ToolDomain from that ToolDto. ApplyDtoToDb then writes back to the row,
 * taking most values from the ToolDto and a few from the ToolDomain. The ToolDomain should be
 * built with FromDtoToDomain and changed as needed before ApplyDtoToDb runs, so the values it
 * holds are the ones that get stored.
 */
using System.Linq.Expressions;

using BeasBusiness.Models.Tool;

namespace BeasBusiness.Mappings.Entities.Tool;

/// <summary>
/// Stateless mapping helpers for tools, visible only inside this assembly.
/// </summary>
internal static class ToolMapper
{
    /// <summary>
    /// Kept as an expression tree rather than a compiled delegate, so a query provider can
    /// translate it. Only checks and calls the provider can translate belong here. A null or blank
    /// ToolTypeId becomes "W", so "  " maps to "W" and " X " to "X". The flags use different rules:
    /// Active is true for any nonzero value, while Blocked and Chooseable are true only for exactly
    /// 1, so a stored 2 gives Active true but Blocked false. A null CapacityPlanning becomes 1, and
    /// CapacityCheckLimit is true only for "J", so null gives false.
    /// </summary>
    public static readonly Expression<Func<ToolDB, ToolDto>> FromDbToDto = db => new ToolDto
    {
        Code = db.Code.Trim(),
        Description = db.Description,
        ToolTypeId = db.ToolTypeId != null && db.ToolTypeId.Trim() != "" ? db.ToolTypeId.Trim() : "W",
        ItemCode = db.ItemCode,
        DrawingNumber = db.DrawingNumber,
        Kind = db.Kind,
        CardCode = db.CardCode,
        Project = db.Project,
        Warehouse = db.Warehouse,
        BinLocation = db.BinLocation,
        Quantity = db.Quantity,
        Remarks = db.Remarks,
        Active = db.Active != 0,
        Blocked = db.Blocked == 1,
        BlockedUntil = db.BlockedUntil,
        BlockedReason = db.BlockedReason,
        PurchaseDate = db.PurchaseDate,
        VendorCode = db.VendorCode != null ? db.VendorCode.Trim() : null,
        Manufacturer = db.Manufacturer,
        AcquisitionCost = db.AcquisitionCost,
        CostPer = db.CostPer,
        OperatingDuration = db.OperatingDuration,
        OperatingTime = db.OperatingTime,
        MaintenanceCost = db.MaintenanceCost,
        MaintenanceCostPer = db.MaintenanceCostPer,
        TimeCostTimePer = db.TimeCostTimePer,
        TimeCostGk = db.TimeCostGk,
        TimeCostVk = db.TimeCostVk,
        KTimeTypeId = db.KTimeTypeId != null ? db.KTimeTypeId.Trim() : null,
        WTimeTypeId = db.WTimeTypeId != null ? db.WTimeTypeId.Trim() : null,
        PurchaseRemarks = db.PurchaseRemarks,
        Yield = db.Yield,
        ApsView = db.ApsView,
        CapacityPlanning = db.CapacityPlanning ?? 1,
        CapacityCheckLimit = db.CapacityCheckLimit == "J",
        DeterminedTime = db.DeterminedTime,
        Chooseable = db.Chooseable == 1,
        Status = db.Status,
        MaintenanceInfo = db.MaintenanceInfo,
        CounterReading = db.CounterReading,
        CounterReadingDate = db.CounterReadingDate,
        Image1 = db.Image1,
        Image2 = db.Image2,
        Image3 = db.Image3,
        Documents = db.Documents,
        UDF1 = db.UDF1,
        UDF2 = db.UDF2,
        UDF3 = db.UDF3,
        UDF4 = db.UDF4,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser
    };

    /// <summary>
    /// Copies the planning and blocking values directly. The optional text fields are gathered into
    /// the Texts dictionary instead of separate properties.
    /// </summary>
    public static ToolDomain FromDtoToDomain(ToolDto dto)
    {
        // Remarks, PurchaseRemarks, Documents, Status and the audit fields are not carried into
        // the domain object.
        return new ToolDomain
        {
            Code = dto.Code,
            Description = dto.Description,
            ToolTypeId = dto.ToolTypeId,
            Quantity = dto.Quantity,
            CostPer = dto.CostPer,
            TimeCostTimePer = dto.TimeCostTimePer,
            CapacityPlanning = dto.CapacityPlanning,
            DeterminedTime = dto.DeterminedTime,
            Chooseable = dto.Chooseable,
            Blocked = dto.Blocked,
            BlockedUntil = dto.BlockedUntil,
            BlockedReason = dto.BlockedReason,
            Components = dto.Components,
            CostChanges = dto.CostChanges,
            Texts = new Dictionary<string, (string, int)>
            {
                // Each key pairs a dto value, which may be null, with a fixed number. The keys are
                // display labels, so renaming one changes the dictionary's contents.
                ["Item code"] = (dto.ItemCode, 50),
                ["Drawing number"] = (dto.DrawingNumber, 50),
                ["Kind"] = (dto.Kind, 100),
                ["Customer"] = (dto.CardCode, 20),
                ["Project"] = (dto.Project, 20),
                ["Warehouse"] = (dto.Warehouse, 20),
                ["Bin location"] = (dto.BinLocation, 228),
                ["Vendor"] = (dto.VendorCode, 20),
                ["Manufacturer"] = (dto.Manufacturer, 50),
                ["Cost element purchase"] = (dto.KTimeTypeId, 20),
                ["Cost element maintenance"] = (dto.WTimeTypeId, 20),
                ["Image 1"] = (dto.Image1, 255),
                ["Image 2"] = (dto.Image2, 255),
                ["Image 3"] = (dto.Image3, 255),
                ["UDF1"] = (dto.UDF1, 100),
                ["UDF2"] = (dto.UDF2, 100),
                ["UDF3"] = (dto.UDF3, 100),
                ["UDF4"] = (dto.UDF4, 100),
            }
        };
    }

    /// <summary>
    /// Writes into an existing row in place. It never touches Code, Status, MaintenanceInfo, the
    /// counter readings or the created and modified fields, so those keep whatever the row already
    /// held.
    /// </summary>
    public static void ApplyDtoToDb(ToolDto dto, ToolDomain domain, ToolDB db)
    {
        // A null description is stored as an empty string, while the other text fields are stored
        // as null.
        db.Description = dto.Description ?? "";
        db.ItemCode = dto.ItemCode;
        db.DrawingNumber = dto.DrawingNumber;
        db.Kind = dto.Kind;
        db.CardCode = dto.CardCode;
        db.Project = dto.Project;
        db.Warehouse = dto.Warehouse;
        db.BinLocation = dto.BinLocation;
        db.Quantity = dto.Quantity;
        db.Remarks = dto.Remarks;
        // This writes only 1 or 0, so a row that had some other nonzero Active value is normalized
        // to 1.
        db.Active = dto.Active ? 1 : 0;
        // The blocking fields come from the domain object, not the dto, so changes made to the
        // domain after FromDtoToDomain are what get saved.
        db.Blocked = domain.Blocked ? 1 : 0;
        db.BlockedUntil = domain.BlockedUntil;
        db.BlockedReason = domain.BlockedReason;
        db.PurchaseDate = dto.PurchaseDate;
        db.VendorCode = dto.VendorCode;
        db.Manufacturer = dto.Manufacturer;
        db.AcquisitionCost = dto.AcquisitionCost;
        db.CostPer = dto.CostPer;
        db.OperatingDuration = dto.OperatingDuration;
        db.OperatingTime = dto.OperatingTime;
        db.MaintenanceCost = dto.MaintenanceCost;
        db.MaintenanceCostPer = dto.MaintenanceCostPer;
        db.TimeCostTimePer = dto.TimeCostTimePer;
        db.TimeCostGk = dto.TimeCostGk;
        db.TimeCostVk = dto.TimeCostVk;
        db.KTimeTypeId = dto.KTimeTypeId;
        db.WTimeTypeId = dto.WTimeTypeId;
        db.PurchaseRemarks = dto.PurchaseRemarks;
        db.Yield = dto.Yield;
        db.ApsView = dto.ApsView;
        db.CapacityPlanning = domain.CapacityPlanning;
        // This reverses the read mapping: true is stored as "J" and false as "N", never as null.
        db.CapacityCheckLimit = dto.CapacityCheckLimit ? "J" : "N";
        db.DeterminedTime = domain.DeterminedTime;
        db.Chooseable = domain.Chooseable ? 1 : 0;
        db.Image1 = dto.Image1;
        db.Image2 = dto.Image2;
        db.Image3 = dto.Image3;
        db.Documents = dto.Documents;
        db.UDF1 = dto.UDF1;
        db.UDF2 = dto.UDF2;
        db.UDF3 = dto.UDF3;
        db.UDF4 = dto.UDF4;
    }
}
