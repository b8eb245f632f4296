/*
 * Maps QC reference data between the database row, the DTO and the domain model. The read path is
 * an expression that joins a reference row with an optional inspection plan, a card name and an
 * inventory unit into a DTO. The write path turns a DTO into a domain object, then copies that
 * onto an existing database row.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcReference;

namespace BeasBusiness.Mappings.Entities.QcReference;

internal static class QcReferenceMapper
{
    /// <summary>
    /// Built as an expression tree so a query provider can translate it, which is why null checks
    /// use conditionals instead of the null-propagating operator that expression trees reject.
    /// ItemCode and Type become "" when null, while CardCode stays null. With no plan, PlanExists
    /// and PlanReleased are false and every Plan field is null. PlanReleased needs QcReleased to be
    /// exactly 1.
    /// </summary>
    public static readonly Expression<Func<QcReferenceDB, QcInspectionPlanDB?, string?, string?, QcReferenceDto>> FromDbToDto = (db, plan, cardName, inventoryUoM) => new QcReferenceDto
    {
        // Identity
        Number = db.Number,
        ItemCode = db.ItemCode != null ? db.ItemCode.Trim() : "",
        SortId = db.SortId,

        // Discriminator
        Type = db.Type != null ? db.Type.Trim() : "",

        // Header
        InspectionPlanId = db.InspectionPlanId,
        Info = db.Info,
        QcInfo = db.QcInfo,
        RuleId = db.RuleId,
        CardCode = db.CardCode != null ? db.CardCode.Trim() : null,
        CardName = cardName,
        WhsCode = db.WhsCode,
        Version = db.Version,
        QuantityFrom = db.QuantityFrom,
        QuantityTo = db.QuantityTo,
        InventoryUoM = inventoryUoM,

        // Validity
        DateFrom = db.DateFrom,
        DateTo = db.DateTo,

        // Display settings
        Bitmap = db.Bitmap,
        ColorId = db.ColorId,

        // User defined fields
        UDF1 = db.UDF1,
        UDF2 = db.UDF2,
        UDF3 = db.UDF3,
        UDF4 = db.UDF4,

        // Plan details
        PlanExists = plan != null,
        PlanReleased = plan != null && plan.QcReleased == 1,
        PlanValidFrom = plan != null ? plan.ValidFrom : null,
        PlanValidTo = plan != null ? plan.ValidTo : null,
        PlanInfo = plan != null ? plan.Info : null,
        PlanBitmap = plan != null ? plan.Bitmap : null,
        PlanColorId = plan != null ? plan.ColorId : null,

        // Audit
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser
    };

    /// <summary>
    /// Number, SortId, CardName, InventoryUoM, the plan fields and the audit fields are not carried
    /// over. Dates keep only their day part, so a time of 14:30 becomes midnight of the same day.
    /// </summary>
    public static QcReferenceDomain FromDtoToDomain(QcReferenceDto dto) => new QcReferenceDomain
    {
        ItemCode = dto.ItemCode,

        // Discriminator
        Type = dto.Type,

        // Header
        InspectionPlanId = dto.InspectionPlanId,
        Info = dto.Info,
        QcInfo = dto.QcInfo,
        RuleId = dto.RuleId,
        CardCode = dto.CardCode,
        WhsCode = dto.WhsCode,
        Version = dto.Version,
        QuantityFrom = dto.QuantityFrom,
        QuantityTo = dto.QuantityTo,

        // Validity — strip time component
        DateFrom = dto.DateFrom?.Date,
        DateTo = dto.DateTo?.Date,

        // Display settings
        Bitmap = dto.Bitmap,
        ColorId = dto.ColorId,

        // User defined fields
        UDF1 = dto.UDF1,
        UDF2 = dto.UDF2,
        UDF3 = dto.UDF3,
        UDF4 = dto.UDF4
    };

    /// <summary>
    /// Overwrites editable columns in place, and a null domain value clears its column. ItemCode,
    /// Number, SortId and the audit columns are left untouched, so the row keeps its identity.
    /// </summary>
    public static void ApplyDomainToDb(QcReferenceDomain domain, QcReferenceDB db)
    {
        // Header
        db.Type = domain.Type;
        db.InspectionPlanId = domain.InspectionPlanId;
        db.Info = domain.Info;
        db.QcInfo = domain.QcInfo;
        db.RuleId = domain.RuleId;
        db.CardCode = domain.CardCode;
        db.WhsCode = domain.WhsCode;
        db.Version = domain.Version;
        db.QuantityFrom = domain.QuantityFrom;
        db.QuantityTo = domain.QuantityTo;

        // Validity
        db.DateFrom = domain.DateFrom;
        db.DateTo = domain.DateTo;

        // Display settings
        db.Bitmap = domain.Bitmap;
        db.ColorId = domain.ColorId;

        // User defined fields
        db.UDF1 = domain.UDF1;
        db.UDF2 = domain.UDF2;
        db.UDF3 = domain.UDF3;
        db.UDF4 = domain.UDF4;
    }
}
