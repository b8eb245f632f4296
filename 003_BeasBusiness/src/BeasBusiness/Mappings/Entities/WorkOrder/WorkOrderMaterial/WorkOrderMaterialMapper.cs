/*
 * Converts work-order material records between three shapes: the database entity, the DTO and the
 * domain model. The read direction, FromDbToDto, is kept as an expression tree so a LINQ query
 * provider can translate it into a query projection; it can also be compiled for in-memory use. It
 * trims string columns on the way out. FromDtoToDb builds a fresh entity, while ApplyDtoToDb
 * overwrites an entity the caller has already loaded. FromDtoToDomain copies a subset of the DTO
 * into the domain model. The class is static and holds no mutable state, so the methods can be
 * called in any order and from any thread.
 */
namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderMaterial;

using System.Linq.Expressions;
using global::BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

/// <summary>
/// Mapper für WorkOrderMaterial-Entitäten.
/// </summary>
internal static class WorkOrderMaterialMapper
{
    /// <summary>
    /// Expression für das Mapping von Datenbank zu DTO.
    /// </summary>
    public static readonly Expression<Func<WorkOrderMaterialDB, WorkOrderMaterialDto>> FromDbToDto = db =>
        new WorkOrderMaterialDto
        {
            // Vom DB-Modell geerbt (ItemNumberDB)
            ItemCode = db.ItemCode,
            ItemName = db.ItemName == null ? null : db.ItemName.Trim(),
            DrawingNumber = db.DrawingNumber == null ? null : db.DrawingNumber.Trim(),
            RawMaterialId = db.RawMaterialId == null ? null : db.RawMaterialId.Trim(),
            
            // Vom DB-Modell geerbt (MaterialMasterDataDB)
            MatchCode = db.MatchCode == null ? null : db.MatchCode.Trim(),
            Group = db.Group == null ? null : db.Group.Trim(),
            Number = db.Number,
            Project = db.Project == null ? null : db.Project.Trim(),
            PositionText = db.PositionText,
            SortId = db.SortId,
            ToLineNumber = db.ToLineNumber,
            BbdOption = db.BbdOption == null ? null : db.BbdOption.Trim(),
            OriginalPositionId = db.OriginalPositionId,
            DinStandard = db.DinStandard == null ? null : db.DinStandard.Trim(),
            PhantomAssemblyGroup = db.PhantomAssemblyGroup == null ? null : db.PhantomAssemblyGroup.Trim(),
            PhantomAssemblyGroupPosition = db.PhantomAssemblyGroupPosition,
            PhantomAssemblyGroupQuantity = db.PhantomAssemblyGroupQuantity,
            OperationId = db.OperationId,
            Closed = db.Closed,
            StockQuantity = db.StockQuantity,
            ConsumptionQuantity = db.ConsumptionQuantity,
            QuantityPer = db.QuantityPer,
            WasteQuantity = db.WasteQuantity,
            UnitConversionFactor = db.UnitConversionFactor,
            Scrap = db.Scrap,
            RoundType = db.RoundType,
            RoundDecimals = db.RoundDecimals,
            DontBookScrap = db.DontBookScrap,
            Dimension1 = db.Dimension1,
            Dimension2 = db.Dimension2,
            Dimension3 = db.Dimension3,
            Version = db.Version == null ? null : db.Version.Trim(),
            ColorId = db.ColorId,
            StatusIcon = db.StatusIcon == null ? null : db.StatusIcon.Trim(),
            InputQuantity = db.InputQuantity,
            InputUnit = db.InputUnit == null ? null : db.InputUnit.Trim(),
            InputFactor = db.InputFactor,
            ScrapPercent = db.ScrapPercent,
            WasteQuantityWarehouse = db.WasteQuantityWarehouse,
            ConsumptionUnit = db.ConsumptionUnit == null ? null : db.ConsumptionUnit.Trim(),
            WarehouseUnit = db.WarehouseUnit == null ? null : db.WarehouseUnit.Trim(),
            TotalQuantityWarehouseUnit = db.TotalQuantityWarehouseUnit,
            Density = db.Density,
            Form = db.Form == null ? null : db.Form.Trim(),
            PlanningMethod = db.PlanningMethod == null ? null : db.PlanningMethod.Trim(),
            PlaningSysNoSubMaterial = db.PlaningSysNoSubMaterial,
            OnlyReservation = db.OnlyReservation,
            RestChargeOff = db.RestChargeOff,
            DeliveryDate = db.DeliveryDate,
            ProjectUid = db.ProjectUid,
            Provided = db.Provided == null ? null : db.Provided.Trim(),
            MaterialCost = db.MaterialCost,
            MarginalCostSurcharge = db.MarginalCostSurcharge,
            FullCostSurcharge = db.FullCostSurcharge,
            ShortVariant = db.ShortVariant == null ? null : db.ShortVariant.Trim(),
            Vri = db.Vri,
            UserText = db.UserText == null ? null : db.UserText.Trim(),
            Info = db.Info == null ? null : db.Info.Trim(),
            UDF1 = db.UDF1 == null ? null : db.UDF1.Trim(),
            UDF2 = db.UDF2 == null ? null : db.UDF2.Trim(),
            UDF3 = db.UDF3 == null ? null : db.UDF3.Trim(),
            UDF4 = db.UDF4 == null ? null : db.UDF4.Trim(),
            UDF5 = db.UDF5 == null ? null : db.UDF5.Trim(),
            UDF6 = db.UDF6 == null ? null : db.UDF6.Trim(),
            UDF7 = db.UDF7 == null ? null : db.UDF7.Trim(),
            UDF8 = db.UDF8 == null ? null : db.UDF8.Trim(),
            UDF9 = db.UDF9 == null ? null : db.UDF9.Trim(),
            UDF10 = db.UDF10 == null ? null : db.UDF10.Trim(),
            UDF11 = db.UDF11 == null ? null : db.UDF11.Trim(),
            UDF12 = db.UDF12 == null ? null : db.UDF12.Trim(),
            UDF13 = db.UDF13 == null ? null : db.UDF13.Trim(),
            UDF14 = db.UDF14 == null ? null : db.UDF14.Trim(),
            UDF15 = db.UDF15 == null ? null : db.UDF15.Trim(),
            
            // Vom DB-Modell geerbt (OrderPositionMaterialDB)
            DocEntry = db.DocEntry,
            LineNumber = db.LineNumber,
            BomLineId = db.BomLineId,
            WarehouseCode = db.WarehouseCode,
            BookedQuantity = db.BookedQuantity,
            BinCode = db.BinCode,
            // Audit-Properties
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser == null ? null : db.CreatedUser.Trim(),
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser == null ? null : db.ModifiedUser.Trim()
        };

    /// <summary>
    /// Mapping von DTO zu Datenbank.
    /// </summary>
    public static Models.WorkOrder.WorkOrderMaterial.WorkOrderMaterialDB FromDtoToDb(Models.WorkOrder.WorkOrderMaterial.WorkOrderMaterialDto dto)
    {
        // A new entity is built on every call and nothing is trimmed, so values come through
        // exactly as the DTO holds them. DocEntry, LineNumber and BomLineId are copied, so the
        // caller decides their values. Number, Provided, ShortVariant, Vri, BookedQuantity and the
        // four audit properties are read by FromDbToDto but not assigned here, so the new entity
        // keeps whatever its type initializes them to. A null dto throws NullReferenceException at
        // the first member access.
        return new Models.WorkOrder.WorkOrderMaterial.WorkOrderMaterialDB
        {
            // Vom DB-Modell geerbt (ItemNumberDB)
            ItemCode = dto.ItemCode,
            ItemName = dto.ItemName,
            DrawingNumber = dto.DrawingNumber,
            RawMaterialId = dto.RawMaterialId,
            ConsumptionUnit = dto.ConsumptionUnit,
            WarehouseUnit = dto.WarehouseUnit,
            TotalQuantityWarehouseUnit = dto.TotalQuantityWarehouseUnit,
            
            // Vom DB-Modell geerbt (MaterialMasterDataDB)
            MatchCode = dto.MatchCode,
            Group = dto.Group,
            Project = dto.Project,
            PositionText = dto.PositionText,
            SortId = dto.SortId,
            ToLineNumber = dto.ToLineNumber,
            BbdOption = dto.BbdOption,
            OriginalPositionId = dto.OriginalPositionId,
            DinStandard = dto.DinStandard,
            PhantomAssemblyGroup = dto.PhantomAssemblyGroup,
            PhantomAssemblyGroupPosition = dto.PhantomAssemblyGroupPosition,
            PhantomAssemblyGroupQuantity = dto.PhantomAssemblyGroupQuantity,
            OperationId = dto.OperationId,
            Closed = dto.Closed,
            StockQuantity = dto.StockQuantity,
            ConsumptionQuantity = dto.ConsumptionQuantity,
            QuantityPer = dto.QuantityPer,
            WasteQuantity = dto.WasteQuantity,
            UnitConversionFactor = dto.UnitConversionFactor,
            Scrap = dto.Scrap,
            RoundType = dto.RoundType,
            RoundDecimals = dto.RoundDecimals,
            DontBookScrap = dto.DontBookScrap,
            Dimension1 = dto.Dimension1,
            Dimension2 = dto.Dimension2,
            Dimension3 = dto.Dimension3,
            Version = dto.Version,
            ColorId = dto.ColorId,
            StatusIcon = dto.StatusIcon,
            InputQuantity = dto.InputQuantity,
            InputUnit = dto.InputUnit,
            InputFactor = dto.InputFactor,
            ScrapPercent = dto.ScrapPercent,
            WasteQuantityWarehouse = dto.WasteQuantityWarehouse,
            Density = dto.Density,
            Form = dto.Form,
            PlanningMethod = dto.PlanningMethod,
            PlaningSysNoSubMaterial = dto.PlaningSysNoSubMaterial,
            OnlyReservation = dto.OnlyReservation,
            RestChargeOff = dto.RestChargeOff,
            DeliveryDate = dto.DeliveryDate,
            ProjectUid = dto.ProjectUid,
            MaterialCost = dto.MaterialCost,
            MarginalCostSurcharge = dto.MarginalCostSurcharge,
            FullCostSurcharge = dto.FullCostSurcharge,
            UserText = dto.UserText,
            Info = dto.Info,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            UDF5 = dto.UDF5,
            UDF6 = dto.UDF6,
            UDF7 = dto.UDF7,
            UDF8 = dto.UDF8,
            UDF9 = dto.UDF9,
            UDF10 = dto.UDF10,
            UDF11 = dto.UDF11,
            UDF12 = dto.UDF12,
            UDF13 = dto.UDF13,
            UDF14 = dto.UDF14,
            UDF15 = dto.UDF15,

            // Vom DB-Modell geerbt (OrderPositionMaterialDB)
            DocEntry = dto.DocEntry,
            LineNumber = dto.LineNumber,
            BomLineId = dto.BomLineId,
            WarehouseCode = dto.WarehouseCode,
            BinCode = dto.BinCode,
        };
    }

    /// <summary>
    /// Aktualisiert ein DB-Modell aus einem DTO.
    /// Wird für Update-Operationen verwendet, wenn das Model bereits aus der DB geladen wurde.
    /// </summary>
    public static void ApplyDtoToDb(Models.WorkOrder.WorkOrderMaterial.WorkOrderMaterialDto dto, Models.WorkOrder.WorkOrderMaterial.WorkOrderMaterialDB db)
    {
        // Vom DB-Modell geerbt (ItemNumberDB)
        db.ItemCode = dto.ItemCode;
        // Every assignment in this method is unconditional, so it replaces values rather than
        // merging them. A null or default value in the DTO overwrites what was loaded. For
        // example, a DTO whose ItemName is null clears ItemName on the entity. Callers that only
        // want to change some fields must fill the DTO with the current values first.
        db.ItemName = dto.ItemName;
        db.DrawingNumber = dto.DrawingNumber;
        db.RawMaterialId = dto.RawMaterialId;
        // If the DTO came from FromDbToDto, ConsumptionUnit and WarehouseUnit were trimmed on
        // read. The trimmed text is written back as it is, so any whitespace stripped on read is
        // not restored.
        db.ConsumptionUnit = dto.ConsumptionUnit;
        db.WarehouseUnit = dto.WarehouseUnit;
        // TotalQuantityWarehouseUnit is stored as given and is not recalculated from the
        // quantities or factors. Keeping it consistent with them is up to the caller.
        db.TotalQuantityWarehouseUnit = dto.TotalQuantityWarehouseUnit;
        
        // Vom DB-Modell geerbt (MaterialMasterDataDB)
        db.MatchCode = dto.MatchCode;
        // FromDbToDto reads Number, Provided, ShortVariant and Vri in this same group, but none of
        // them is assigned in this method. The loaded entity therefore keeps its stored values for
        // those four fields whatever the DTO holds.
        db.Group = dto.Group;
        db.Project = dto.Project;
        db.PositionText = dto.PositionText;
        // Only this one entity is touched. Changing SortId or ToLineNumber here does not shift or
        // renumber any other material line.
        db.SortId = dto.SortId;
        db.ToLineNumber = dto.ToLineNumber;
        db.BbdOption = dto.BbdOption;
        db.OriginalPositionId = dto.OriginalPositionId;
        db.DinStandard = dto.DinStandard;
        // The three phantom assembly group fields are copied independently. No check ties the
        // position or quantity to whether PhantomAssemblyGroup is set.
        db.PhantomAssemblyGroup = dto.PhantomAssemblyGroup;
        db.PhantomAssemblyGroupPosition = dto.PhantomAssemblyGroupPosition;
        db.PhantomAssemblyGroupQuantity = dto.PhantomAssemblyGroupQuantity;
        db.OperationId = dto.OperationId;
        // Closed is overwritten like every other field, so the DTO must carry the current state if
        // the update is not meant to change it.
        db.Closed = dto.Closed;
        db.StockQuantity = dto.StockQuantity;
        db.ConsumptionQuantity = dto.ConsumptionQuantity;
        db.QuantityPer = dto.QuantityPer;
        db.WasteQuantity = dto.WasteQuantity;
        // UnitConversionFactor and the quantities around it are stored without any arithmetic. No
        // derived quantity is recomputed in this method when a factor changes.
        db.UnitConversionFactor = dto.UnitConversionFactor;
        // Scrap, ScrapPercent and DontBookScrap are assigned separately, with no check that Scrap
        // agrees with ScrapPercent.
        db.Scrap = dto.Scrap;
        // RoundType and RoundDecimals are only stored. The mapper applies no rounding to any
        // quantity.
        db.RoundType = dto.RoundType;
        db.RoundDecimals = dto.RoundDecimals;
        db.DontBookScrap = dto.DontBookScrap;
        db.Dimension1 = dto.Dimension1;
        db.Dimension2 = dto.Dimension2;
        db.Dimension3 = dto.Dimension3;
        // Version, StatusIcon, InputUnit and Form are trimmed in FromDbToDto and written back here
        // without further change.
        db.Version = dto.Version;
        db.ColorId = dto.ColorId;
        db.StatusIcon = dto.StatusIcon;
        // InputQuantity, InputUnit and InputFactor are copied as three separate values. No input
        // quantity is converted into consumption or warehouse units in this method.
        db.InputQuantity = dto.InputQuantity;
        db.InputUnit = dto.InputUnit;
        db.InputFactor = dto.InputFactor;
        db.ScrapPercent = dto.ScrapPercent;
        db.WasteQuantityWarehouse = dto.WasteQuantityWarehouse;
        db.Density = dto.Density;
        db.Form = dto.Form;
        db.PlanningMethod = dto.PlanningMethod;
        // PlaningSysNoSubMaterial is used under that exact name in every mapping of this class, so
        // a rename must change all of them.
        db.PlaningSysNoSubMaterial = dto.PlaningSysNoSubMaterial;
        db.OnlyReservation = dto.OnlyReservation;
        db.RestChargeOff = dto.RestChargeOff;
        // DeliveryDate is assigned directly, with no time-zone or date-only conversion.
        db.DeliveryDate = dto.DeliveryDate;
        db.ProjectUid = dto.ProjectUid;
        // The cost figures and both surcharges are stored as given. No surcharge is derived from
        // MaterialCost here.
        db.MaterialCost = dto.MaterialCost;
        db.MarginalCostSurcharge = dto.MarginalCostSurcharge;
        db.FullCostSurcharge = dto.FullCostSurcharge;
        db.UserText = dto.UserText;
        db.Info = dto.Info;
        // Each of UDF1 to UDF15 is trimmed on read when it is not null and written back here
        // exactly as the DTO holds it.
        db.UDF1 = dto.UDF1;
        db.UDF2 = dto.UDF2;
        db.UDF3 = dto.UDF3;
        db.UDF4 = dto.UDF4;
        db.UDF5 = dto.UDF5;
        db.UDF6 = dto.UDF6;
        db.UDF7 = dto.UDF7;
        db.UDF8 = dto.UDF8;
        db.UDF9 = dto.UDF9;
        db.UDF10 = dto.UDF10;
        db.UDF11 = dto.UDF11;
        db.UDF12 = dto.UDF12;
        db.UDF13 = dto.UDF13;
        db.UDF14 = dto.UDF14;
        // CreatedTimestamp, CreatedUser, ModifiedTimestamp and ModifiedUser are read by
        // FromDbToDto, but neither this method nor FromDtoToDb assigns them. An update through
        // this mapper leaves them as loaded.
        db.UDF15 = dto.UDF15;

        // Vom DB-Modell geerbt (OrderPositionMaterialDB)
        db.WarehouseCode = dto.WarehouseCode;
        // WarehouseCode and BinCode are the only OrderPositionMaterialDB fields written here.
        // DocEntry, LineNumber, BomLineId and BookedQuantity stay as loaded, so the DTO cannot
        // change them through this method.
        db.BinCode = dto.BinCode;
    }

    /// <summary>
    /// Konvertiert ein WorkOrderMaterialDto zu einem WorkOrderMaterialDomain (Domain-Modell).
    /// Enthält nur die Properties, die im Domain-Modell definiert sind.
    /// </summary>
    public static WorkOrderMaterialDomain FromDtoToDomain(WorkOrderMaterialDto dto)
    {
        // This is a plain property copy with no trimming and no checks. ToLineNumber, BbdOption,
        // OriginalPositionId, DinStandard, the three phantom assembly group fields,
        // ConsumptionUnit, WarehouseUnit, TotalQuantityWarehouseUnit, Number, Provided,
        // ShortVariant, Vri, BookedQuantity and the audit fields are not carried over. For
        // example, a DTO with PhantomAssemblyGroup set yields a domain object that has no such
        // value. A null dto throws NullReferenceException.
        return new WorkOrderMaterialDomain
        {
            // Vom DB-Modell geerbt (OrderPositionMaterialDB)
            DocEntry = dto.DocEntry,
            LineNumber = dto.LineNumber,
            BomLineId = dto.BomLineId,
            
            // Vom DB-Modell geerbt (ItemNumberDB)
            ItemCode = dto.ItemCode,
            ItemName = dto.ItemName,
            DrawingNumber = dto.DrawingNumber,
            RawMaterialId = dto.RawMaterialId,
            
            // Vom DB-Modell geerbt (MaterialMasterDataDB)
            MatchCode = dto.MatchCode,
            Group = dto.Group,
            Project = dto.Project,
            PositionText = dto.PositionText,
            SortId = dto.SortId,
            OperationId = dto.OperationId,
            Closed = dto.Closed,
            StockQuantity = dto.StockQuantity,
            ConsumptionQuantity = dto.ConsumptionQuantity,
            QuantityPer = dto.QuantityPer,
            WasteQuantity = dto.WasteQuantity,
            UnitConversionFactor = dto.UnitConversionFactor,
            Scrap = dto.Scrap,
            RoundType = dto.RoundType,
            RoundDecimals = dto.RoundDecimals,
            DontBookScrap = dto.DontBookScrap,
            Dimension1 = dto.Dimension1,
            Dimension2 = dto.Dimension2,
            Dimension3 = dto.Dimension3,
            Version = dto.Version,
            ColorId = dto.ColorId,
            StatusIcon = dto.StatusIcon,
            InputQuantity = dto.InputQuantity,
            InputUnit = dto.InputUnit,
            InputFactor = dto.InputFactor,
            ScrapPercent = dto.ScrapPercent,
            WasteQuantityWarehouse = dto.WasteQuantityWarehouse,
            Density = dto.Density,
            Form = dto.Form,
            PlanningMethod = dto.PlanningMethod,
            PlaningSysNoSubMaterial = dto.PlaningSysNoSubMaterial,
            OnlyReservation = dto.OnlyReservation,
            RestChargeOff = dto.RestChargeOff,
            DeliveryDate = dto.DeliveryDate,
            ProjectUid = dto.ProjectUid,
            MaterialCost = dto.MaterialCost,
            MarginalCostSurcharge = dto.MarginalCostSurcharge,
            FullCostSurcharge = dto.FullCostSurcharge,
            UserText = dto.UserText,
            Info = dto.Info,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            UDF5 = dto.UDF5,
            UDF6 = dto.UDF6,
            UDF7 = dto.UDF7,
            UDF8 = dto.UDF8,
            UDF9 = dto.UDF9,
            UDF10 = dto.UDF10,
            UDF11 = dto.UDF11,
            UDF12 = dto.UDF12,
            UDF13 = dto.UDF13,
            UDF14 = dto.UDF14,
            UDF15 = dto.UDF15,
            
            // Vom DB-Modell geerbt (OrderPositionMaterialDB)
            WarehouseCode = dto.WarehouseCode,
            BinCode = dto.BinCode,
        };
    }
}
