/*
 * Builds one expression tree that turns a work-order database row into a work-order DTO, mostly by
 * copying fields one to one. Because it is an expression rather than a compiled delegate, it can
 * be handed to a LINQ provider that translates it, including the aggregates over positions and
 * their operations, or it can be compiled and run in memory. The derived fields are the booleans,
 * the planning flags over positions, the status text and the planned time.
 */
using BeasBusiness.Models.WorkOrder;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder;

/// <summary>
/// Integer flags become true only when they equal exactly 1, so 0, 2 or any other value maps to
/// false. The three planning flags are true when any position that is not closed has its matching
/// flag set to 1, so a work order with no positions gets false. Status is "Closed" whenever Closed
/// is set; otherwise it is "In Work" if Worktime or ReceiptCount is positive, else "Open".
/// </summary>
internal static class WorkOrderMapper
{
    /// <summary>
    /// SollZeit adds up, for each position, (consumption + waste) times the run time of its active
    /// ("J") operations, plus setup times that are not multiplied by quantity. A zero or missing
    /// utilization or per-quantity value counts as 1. Example: consumption 10, run 2, utilization
    /// 0→1, per-quantity 2, setup 5 gives 10×(2/1×1/2×1)+5 = 15.
    /// </summary>
    public static readonly Expression<Func<WorkOrderDB, WorkOrderDto>> FromDbToDto =
    (db) => new WorkOrderDto
    {
        DocEntry = db.DocEntry,
        Closed = db.Closed,
        Locked = db.Locked,
        CreateDate = db.CreateDate,
        DeliveryDate = db.DeliveryDate,
        ClosedDate = db.ClosedDate,
        StartDate = db.StartDate,
        EndDate = db.EndDate,
        OrderDate = db.OrderDate,
        SalesOrder = db.SalesOrder,
        CustomerId = db.CustomerId,
        CustomerName = db.CustomerName,
        CustomerStreet = db.CustomerStreet,
        CustomerZip = db.CustomerZip,
        CustomerCity = db.CustomerCity,
        CustomerCountry = db.CustomerCountry,
        CustomerPhone = db.CustomerPhone,
        CustomerShipToCode = db.CustomerShipToCode,
        Item = db.Item,
        Type = db.Type,
        PicturBitmap = db.PicturBitmap,
        AdditionalText = db.AdditionalText,
        Project = db.Project,
        StatusId = db.StatusId,
        PrintFlag = db.PrintFlag,
        Worktime = db.Worktime,
        IstZeit = db.IstZeit,
        ReceiptCount = db.ReceiptCount,
        PriorityId = db.PriorityId,
        PlanningOrder = (db.PlanningOrder == 1),
        Overhead = (db.Overhead == 1),
        ApsStatus = (db.ApsStatus == 1),
        Unvisible = (db.Unvisible == 1),
        TimeCalculate = (db.TimeCalculate == 1),
        PlannedCosts = db.PlannedCosts,
        PlannedHours = db.PlannedHours,
        Prjuid = db.Prjuid,
        ColorNr = db.ColorNr,
        CanConfirmTime = db.Positions.Any(p => !p.Closed && (p.StartTimeRequest == 1)),
        ConsideredInMaterialPlanning = db.Positions.Any(p => !p.Closed && (p.StartDisposition == 1)),
        ConsideredInAps = db.Positions.Any(p => !p.Closed && (p.StartCapacityPlanning == 1)),
        BPLId = db.BPLId,
        BPLName = db.BPLName,
        ProjectUser1 = db.ProjectUser1,
        ProjectUser2 = db.ProjectUser2,
        ProjectState = db.ProjectState,
        ProjInfo1 = db.ProjInfo1,
        ProjInfo2 = db.ProjInfo2,
        ProjUDF1 = db.ProjUDF1,
        ProjUDF2 = db.ProjUDF2,
        ProjUDF3 = db.ProjUDF3,
        ProjUDF4 = db.ProjUDF4,
        
        SollZeit = db.Positions
            .Sum(p =>
                ((p.QuantityConsumption ?? 0) + (p.QuantityWaste ?? 0)) *
                p.Operations.Where(a => a.Active == "J")
                    .Sum(a => (((a.HandlingTime ?? 0) + (a.PlannedRunTime ?? 0)) + (a.TeardownTime ?? 0))
                    / (((a.Utilization ?? 0) == 0) ? 1 : (a.Utilization ?? 1))
                    * (a.OperationCount ?? 1)
                    / (((a.QuantityPer ?? 0) == 0) ? 1 : (a.QuantityPer ?? 1))
                    * (a.TimePerQuantity ?? 1m))
                +
                p.Operations.Where(a => a.Active == "J")
                    .Sum(a => (a.PlannedSetupTime ?? 0) * (a.TimePerQuantity ?? 1m))
            ),


        StatusDescription = db.StatusInfo != null ? db.StatusInfo.Description : null,
        StatusPercentId = db.StatusInfo != null ? db.StatusInfo.PercentId : null,
        Status = db.Closed ?
            "Closed" : 
            (((db.Worktime > 0) || (db.ReceiptCount > 0)) ? 
                "In Work" : 
                "Open"),
        LastMessage = db.IstZeit,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser,
        UDF1 = db.UDF1,
        UDF2 = db.UDF2,
        UDF3 = db.UDF3,
        UDF4 = db.UDF4,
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
        UDF15 = db.UDF15
    };
}
