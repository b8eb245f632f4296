using System.Linq.Expressions;
using BeasBusiness.Models.ProductionTime;

namespace BeasBusiness.Mappings.Entities.ProductionTime;

/// <summary>
/// Statischer Mapper zwischen ProductionTimeDB (Entity) und ProductionTimeDto.
/// FromDbToDto kann direkt in LINQ .Select() verwendet werden – übersetzbar zu SQL.
/// </summary>
internal static class ProductionTimeMapper
{
    /// <summary>
    /// Expression-basierter Mapper: DB → DTO.
    /// Navigation-Properties: TimeOperator, Personnel, Resource, WorkOrder, Position, Operation (alle nullable).
    /// Operation-Felder (Description/PositionText) via Navigation Operation (WorkOrderRouting-Entity).
    /// </summary>
    public static readonly Expression<Func<ProductionTimeDB, ProductionTimeDto>> FromDbToDto = db => new()
    {
        BuchNrId = db.BuchNrId,
        BelnrId = db.BelnrId,
        BelposId = db.BelposId,
        PosId = db.PosId,
        Typ = db.Typ,
        TypeName = db.TimeOperator != null ? db.TimeOperator.Name : null,
        Auftrag = db.Auftrag,
        PersId = db.PersId,
        AnfZeit = db.AnfZeit,
        EndZeit = db.EndZeit,
        Zeit = db.Zeit,
        Abgkz = (db.Operation != null && db.Operation.Closed == true) || (db.WorkOrder != null && db.WorkOrder.Closed == true),
        APlatzId = db.APlatzId,
        KststId = db.KststId,
        KostenGk = db.KostenGk,
        KostenVk = db.KostenVk,
        RuestGk = db.RuestGk,
        RuestVk = db.RuestVk,
        MengeGut = db.MengeGut,
        MengeSchlecht = db.MengeSchlecht,
        Grund = db.Grund,
        Auswaertsbearbeitung = db.Auswaertsbearbeitung,
        ResourcenposId = db.ResourcenposId,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser,
        MengeGutRm = db.MengeGutRm,
        MengeSchlechtRm = db.MengeSchlechtRm,
        RmMe = db.RmMe,
        RmFaktor = db.RmFaktor,
        BatchNum = db.BatchNum,
        UDF1 = db.UDF1,
        UDF2 = db.UDF2,
        UDF3 = db.UDF3,
        UDF4 = db.UDF4,
        TimeTypeId = db.TimeTypeId,
        JournalEntry = db.JournalEntry,
        DocDate = db.DocDate,
        AdditionalPcGk = db.AdditionalPcGk,
        AdditionalPcVk = db.AdditionalPcVk,
        AdditionalCostGk = db.AdditionalCostGk,
        AdditionalCostVk = db.AdditionalCostVk,
        Project = db.Project,
        PTimeTypeId = db.PTimeTypeId,
        PCostGk = db.PCostGk,
        PCostVk = db.PCostVk,
        ExternalCost = db.ExternalCost,
        AdditionalPCostGk = db.AdditionalPCostGk,
        AdditionalPCostVk = db.AdditionalPCostVk,
        Cancel = db.Cancel.HasValue && db.Cancel.Value != 0 ? true : false,
        ProcessId = db.ProcessId,
        TimeFactor = db.TimeFactor,
        WkzId = db.WkzId,
        PrjUid = db.PrjUid,
        DisplayName = db.DisplayName,
        PostInDocEntry = db.PostInDocEntry,
        PostOutDocEntry = db.PostOutDocEntry,
        StationName = db.StationName,
        SlaveFromMaster = db.SlaveFromMaster,
        BplId = db.BplId,
        BplName = db.BplName,
        LogInfo = db.LogInfo,
        UDF5 = db.UDF5,
        UDF6 = db.UDF6,
        UDF7 = db.UDF7,
        UDF8 = db.UDF8,
        UDF9 = db.UDF9,
        UDF10 = db.UDF10,
        UDF11 = db.UDF11,
        UDF12 = db.UDF12,
        UDF13 = db.UDF13,
        UDF14 = db.UDF14,
        UDF15 = db.UDF15,
        PostInBomDocEntry = db.PostInBomDocEntry,
        // ── Personnel-Felder ──────────────────────────────────────────────
        FirstName  = db.Personnel != null ? db.Personnel.Name1 : null,
        FirstName2 = db.Personnel != null ? db.Personnel.Name3 : null,
        LastName   = db.Personnel != null ? db.Personnel.Name2 : null,
        // ── Resource-Felder ──────────────────────────────────────────────
        ResourceDescription = db.Resource != null ? db.Resource.Description : null,
        ResourceGroup       = db.Resource != null ? db.Resource.Group       : null,
        ResourceLocation    = db.Resource != null ? db.Resource.Location    : null,
        ResourceType        = db.Resource != null ? db.Resource.ResourceType : null,
        // ── Order-Felder ──────────────────────────────────────────────────
        OrderDate        = db.WorkOrder != null ? db.WorkOrder.OrderDate : null,
        PositionQuantity = db.Position  != null ? db.Position.QuantityConsumption : null,
        PositionUom      = db.Position  != null ? db.Position.UnitOfMeasureCode   : null,
        ItemCode         = db.WorkOrder != null ? db.WorkOrder.Item       : null,
        CustomerId       = db.WorkOrder != null ? db.WorkOrder.CustomerId : null,
        CustomerName     = db.WorkOrder != null ? db.WorkOrder.CustomerName : null,
        AdditionalText   = db.WorkOrder != null ? db.WorkOrder.AdditionalText : null,
        Activity         = db.Operation != null ? db.Operation.Description : null,
        OpSequence       = db.Operation != null ? db.Operation.PositionText : null,
    };
}
