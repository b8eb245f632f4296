/*
 * Converts maintenance plan rows between the database entity and the DTO, and clones plans.
 * FromDbToDto is kept as an expression tree, which a LINQ query provider can translate, and ToDto
 * is the same mapping compiled for in-memory use. ApplyEditableFields writes DTO values back onto
 * an existing entity. CopyTo builds a new entity by sending the source through ToDto and then
 * ApplyEditableFields, so reading and copying share one field list.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Resource.MaintenanceObject;

namespace BeasBusiness.Mappings.Entities.Maintenance;

internal static class MaintenancePlanMapper
{
    /// <summary>
    /// The maintenance object is optional: when obj is null, BaseObjectType and BaseObjectId both
    /// become null. Explicit ternaries stand in for the ?. operator, which expression trees cannot
    /// contain. PlanId and BaseObjectId are trimmed, so "PM01  " becomes "PM01". orderCount comes
    /// from the caller and not from either row.
    /// </summary>
    public static readonly Expression<Func<MaintenancePlanDB, MaintenanceObjectDB?, int, MaintenancePlanDto>>
        FromDbToDto = (db, obj, orderCount) => new MaintenancePlanDto
        {
            MaintenanceNumber = db.MaintenanceNumber,
            PlanId = db.PlanId.Trim(),
            Active = db.Active,
            Remarks = db.Remarks,
            LongDescription = db.LongDescription,
            SortId = db.SortId,
            StartDate = db.StartDate,
            EndDate = db.EndDate,
            StartDisposition = db.StartDisposition,
            BomItemCode = db.BomItemCode,
            RoutingId = db.RoutingId,
            WorkOrderCreateMode = db.WorkOrderCreateMode,
            WorkOrderLeadDays = db.WorkOrderLeadDays,
            WorkOrderItemCode = db.WorkOrderItemCode,
            WorkOrderType = db.WorkOrderType,
            ServiceCallCreateMode = db.ServiceCallCreateMode,
            ServiceCallLeadDays = db.ServiceCallLeadDays,
            ServiceCallSubject = db.ServiceCallSubject,
            ActivityCreateMode = db.ActivityCreateMode,
            ActivityLeadDays = db.ActivityLeadDays,
            ActivityDetails = db.ActivityDetails,
            InterruptionCreateMode = db.InterruptionCreateMode,
            InterruptionLeadDays = db.InterruptionLeadDays,
            InterruptionSubject = db.InterruptionSubject,
            InterruptionReasonId = db.InterruptionReasonId,
            InterruptionFrom = db.InterruptionFrom,
            InterruptionTo = db.InterruptionTo,
            UseInInterruption = db.UseInInterruption,
            EveryPieces = db.EveryPieces,
            EveryHours = db.EveryHours,
            MaxDays = db.MaxDays,
            BitmapName = db.BitmapName,
            ColorId = db.ColorId,
            OrderCount = orderCount,
            BaseObjectType = obj != null ? obj.BaseObjectType : null,
            BaseObjectId = obj != null && obj.BaseObjectId != null ? obj.BaseObjectId.Trim() : null,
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
            UDF15 = db.UDF15,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>
    /// Compiled once when the class is first used, so in-memory callers reuse the exact mapping
    /// that queries translate.
    /// </summary>
    public static readonly Func<MaintenancePlanDB, MaintenanceObjectDB?, int, MaintenancePlanDto> ToDto =
        FromDbToDto.Compile();

    /// <summary>
    /// Mutates db in place. MaintenanceNumber, PlanId, the three scripts and the audit columns are
    /// left untouched, so changing the key or stamping the modification is the caller's job.
    /// OrderCount and the base object fields on the DTO have no entity counterpart here and are
    /// ignored.
    /// </summary>
    public static void ApplyEditableFields(MaintenancePlanDB db, MaintenancePlanDto dto)
    {
        db.Active = dto.Active;
        db.Remarks = dto.Remarks;
        db.LongDescription = dto.LongDescription;
        db.SortId = dto.SortId;
        db.StartDate = dto.StartDate;
        db.EndDate = dto.EndDate;
        db.StartDisposition = dto.StartDisposition;
        db.BomItemCode = dto.BomItemCode;
        db.RoutingId = dto.RoutingId;
        db.WorkOrderCreateMode = dto.WorkOrderCreateMode;
        db.WorkOrderLeadDays = dto.WorkOrderLeadDays;
        db.WorkOrderItemCode = dto.WorkOrderItemCode;
        db.WorkOrderType = dto.WorkOrderType;
        db.ServiceCallCreateMode = dto.ServiceCallCreateMode;
        db.ServiceCallLeadDays = dto.ServiceCallLeadDays;
        db.ServiceCallSubject = dto.ServiceCallSubject;
        db.ActivityCreateMode = dto.ActivityCreateMode;
        db.ActivityLeadDays = dto.ActivityLeadDays;
        db.ActivityDetails = dto.ActivityDetails;
        db.InterruptionCreateMode = dto.InterruptionCreateMode;
        db.InterruptionLeadDays = dto.InterruptionLeadDays;
        db.InterruptionSubject = dto.InterruptionSubject;
        db.InterruptionReasonId = dto.InterruptionReasonId;
        db.InterruptionFrom = dto.InterruptionFrom;
        db.InterruptionTo = dto.InterruptionTo;
        db.UseInInterruption = dto.UseInInterruption;
        db.EveryPieces = dto.EveryPieces;
        db.EveryHours = dto.EveryHours;
        db.MaxDays = dto.MaxDays;
        db.BitmapName = dto.BitmapName;
        db.ColorId = dto.ColorId;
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
        db.UDF15 = dto.UDF15;
    }

    /// <summary>
    /// Returns a new entity under targetMaintenanceNumber and leaves source unchanged. The audit
    /// columns are not copied from source: both the created and modified pairs get currentUser and
    /// now.
    /// </summary>
    public static MaintenancePlanDB CopyTo(MaintenancePlanDB source, int targetMaintenanceNumber, string currentUser, DateTime now)
    {
        // Key, PlanId and scripts are set here because ApplyEditableFields does not carry them and
        // the DTO mapping has no script fields. PlanId is taken straight from source, so it keeps
        // any trailing spaces that ToDto would trim.
        var target = new MaintenancePlanDB
        {
            MaintenanceNumber = targetMaintenanceNumber,
            PlanId = source.PlanId,
            WorkOrderScript = source.WorkOrderScript,
            ServiceCallScript = source.ServiceCallScript,
            ActivityScript = source.ActivityScript,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };
        // Passing a null object and an order count of 0 has no effect on the result, since
        // ApplyEditableFields never reads OrderCount or the base object fields.
        ApplyEditableFields(target, ToDto(source, null, 0));
        return target;
    }
}
