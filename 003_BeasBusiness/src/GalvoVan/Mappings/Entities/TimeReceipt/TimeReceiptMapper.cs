using System.Linq.Expressions;
using BeasBusiness.Database;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;

namespace BeasBusiness.Mappings.Entities.TimeReceipt;

/// <summary>
/// Central mapping between time receipt records and the receipt shapes
/// used across the API:
///
/// <list type="bullet">
///   <item><description><b>DB → DTO</b> — projects a production time row
///   into <see cref="TimeReceiptDto"/> with its work order, position,
///   operation, personnel, resource and time type context inline.</description></item>
///   <item><description><b>Routing → Operation DTO</b> — projects a
///   <see cref="WorkOrderRoutingDB"/> into the joined-with-head+position
///   <see cref="TimeReceiptOperationDto"/>.</description></item>
///   <item><description><b>DTO → legacy SL payload</b> — produces the
///   PascalCase dictionary used when writing a receipt back. Defaults,
///   formatting, and null-stripping all live here.</description></item>
///   <item><description><b>Scrap helpers</b> — convert a scrap DB row to
///   its DTO counterpart and vice-versa.</description></item>
/// </list>
/// </summary>
internal static class TimeReceiptMapper
{
    /// <summary>
    /// DB → DTO projection of a production time row. Related work order,
    /// position, operation, personnel, resource and time type values are
    /// flattened into the DTO.
    /// </summary>
    public static readonly Expression<Func<ProductionTimeDB, TimeReceiptDto>> FromDbToDto =
        db => new TimeReceiptDto
        {
            SystemNumber = db.BuchNrId,
            DocEntry = db.BelnrId,
            LineNumber = db.BelposId,
            LineNumber2 = db.PosId,
            LineNumber3 = db.ResourcenposId,
            Barcode = db.Operation != null ? db.Operation.Number : (int?)null,
            OrderName = db.Auftrag,
            CustomerId = db.WorkOrder != null ? db.WorkOrder.CustomerId : null,
            CustomerName = db.WorkOrder != null ? db.WorkOrder.CustomerName : null,
            Project = db.Project,
            OrderDate = db.WorkOrder != null ? db.WorkOrder.OrderDate : (DateTime?)null,
            ItemCode = db.Position != null ? db.Position.ItemCode : null,
            ItemName = db.Position != null ? db.Position.ItemName : null,
            Activity = db.Operation != null ? db.Operation.Description : null,
            OpSequenceText = db.Operation != null ? db.Operation.PositionText : null,
            PersonnelId = db.PersId != null ? db.PersId.Trim() : null,
            PersonnelName = db.Personnel != null
                ? ((db.Personnel.Name1 ?? "") + " " + (db.Personnel.Name2 ?? "")).Trim()
                : null,
            ResourceId = db.APlatzId != null ? db.APlatzId.Trim() : null,
            ResourceName = db.Resource != null ? db.Resource.Description : null,
            ExternalWork = db.Auswaertsbearbeitung,
            TimeType = db.Typ != null ? db.Typ.Trim() : null,
            TimeTypeName = db.TimeOperator != null ? db.TimeOperator.Name : null,
            CostElementId = db.TimeTypeId != null ? db.TimeTypeId.Trim() : null,
            CostCenter = db.KststId != null ? db.KststId.Trim() : null,
            StartDateTime = db.AnfZeit,
            EndDateTime = db.EndZeit,
            ValuationDate = db.DocDate,
            Duration = db.Zeit,
            QuantityGood = db.MengeGut,
            QuantityScrap = db.MengeSchlecht,
            QuantityGoodRUoM = db.MengeGutRm,
            QuantityScrapRUoM = db.MengeSchlechtRm,
            RUoM = db.RmMe != null ? db.RmMe.Trim() : null,
            RUoMFactor = db.RmFaktor,
            ExternalCosts = db.ExternalCost,
            Remarks = db.Grund,
            BatchNum = db.BatchNum,
            ToolId = db.WkzId != null ? db.WkzId.Trim() : null,
            BplId = db.BplId,
            BplName = db.BplName,
            CloseEntry = db.Abgkz,
            OperationClosed = (bool?)db.Operation.Closed,
            Canceled = (db.Cancel != null && db.Cancel != 0) ? true : false,
            HasJournalEntry = db.JournalEntry,
            LogInfo = db.LogInfo,
            UDF1 = db.UDF1, UDF2 = db.UDF2, UDF3 = db.UDF3, UDF4 = db.UDF4, UDF5 = db.UDF5,
            UDF6 = db.UDF6, UDF7 = db.UDF7, UDF8 = db.UDF8, UDF9 = db.UDF9, UDF10 = db.UDF10,
            UDF11 = db.UDF11, UDF12 = db.UDF12, UDF13 = db.UDF13, UDF14 = db.UDF14, UDF15 = db.UDF15,

            CreatedTimestamp = db.CreatedTimestamp, CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp, ModifiedUser = db.ModifiedUser,
        };

    /// <summary>
    /// Projects a routing operation into the operation lookup DTO. Carries
    /// head/position/operation context flattened into a single row.
    /// </summary>
    public static readonly Expression<Func<WorkOrderRoutingDB, TimeReceiptOperationDto>> FromRoutingToOperationDto =
        op => new TimeReceiptOperationDto
        {
            DocEntry = op.DocEntry,
            LineNumber = op.LineNumber,
            LineNumber2 = op.PosId,
            OrderName = op.Position != null && op.Position.Header != null
                ? op.Position.Header.SalesOrder
                : null,
            CustomerName = op.Position != null && op.Position.Header != null
                ? op.Position.Header.CustomerName
                : null,
            ItemCode = op.Position != null ? op.Position.ItemCode : null,
            ItemName = op.Position != null ? op.Position.ItemName : null,
            Activity = op.Description,
            ResourceId = op.ResourceId != null ? op.ResourceId.Trim() : null,
            ResourceName = op.Resource != null ? op.Resource.Description : null,
            Barcode = op.Number,
            Closed = op.Closed,
            PositionClosed = (bool?)op.Position.Closed,
        };

    // ---------- DTO → SL payload builders ----------

    /// <summary>
    /// Builds a PascalCase dictionary for creating a time receipt. Applies
    /// defaults (time type <c>A</c>, empty remarks, <c>CloseEntry</c> false)
    /// and formats dates and times with the invariant culture.
    /// <para>
    /// Null values are stripped before returning so the payload never
    /// carries explicit <c>null</c>s.
    /// </para>
    /// </summary>
    public static Dictionary<string, object?> BuildLegacyCreatePayload(TimeReceiptDto dto)
    {
        // Defaults replace missing values so the payload always carries TimeType ("A"), Remarks
        // (""), and CloseEntry (false). CalculateDuration, IntermediateReport, ManualBooking,
        // LogInfo and LogInfoHtml are fixed whatever the DTO holds. LineNumber3 is sent as 0
        // unless it is greater than zero, so 0, a negative value, or null (where the property
        // allows it) all become 0. StartTime and EndTime keep only the hour and minute of the time
        // of day: 2024-03-05 14:05:37 becomes "14:05", dropping the date and seconds. The
        // valuation date keeps only the date, as "yyyy-MM-dd". The invariant culture keeps the
        // separators the same whatever the server's culture is. TimeReceiptScrap is always a list,
        // never null, so the key is always present.
        var request = new Dictionary<string, object?>
        {
            ["DocEntry"] = dto.DocEntry,
            ["LineNumber"] = dto.LineNumber,
            ["LineNumber2"] = dto.LineNumber2,
            ["LineNumber3"] = dto.LineNumber3 > 0 ? dto.LineNumber3 : 0,
            ["TimeType"] = dto.TimeType ?? "A",
            ["PersonnelId"] = dto.PersonnelId,
            ["ResourceId"] = dto.ResourceId,
            ["ValuationDate"] = dto.ValuationDate?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
            ["StartTime"] = dto.StartDateTime?.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture),
            ["EndTime"] = dto.EndDateTime?.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture),
            ["Duration"] = dto.Duration,
            ["CalculateDuration"] = false,
            ["QuantityGood"] = dto.QuantityGood,
            ["QuantityScrap"] = dto.QuantityScrap,
            ["QuantityGoodRUoM"] = dto.QuantityGoodRUoM,
            ["QuantityScrapRUoM"] = dto.QuantityScrapRUoM,
            ["RUoM"] = dto.RUoM,
            ["RUoMFactor"] = dto.RUoMFactor,
            ["ExternalCosts"] = dto.ExternalCosts,
            ["CostElementId"] = dto.CostElementId,
            ["CostCenter"] = dto.CostCenter,
            ["BatchNum"] = dto.BatchNum,
            ["Remarks"] = dto.Remarks ?? "",
            ["CloseEntry"] = dto.CloseEntry ?? false,
            ["IntermediateReport"] = false,
            ["ManualBooking"] = false,
            ["LogInfo"] = "",
            ["LogInfoHtml"] = "",
            ["UDF1"] = dto.UDF1, ["UDF2"] = dto.UDF2, ["UDF3"] = dto.UDF3, ["UDF4"] = dto.UDF4,
            ["UDF5"] = dto.UDF5, ["UDF6"] = dto.UDF6, ["UDF7"] = dto.UDF7, ["UDF8"] = dto.UDF8,
            ["UDF9"] = dto.UDF9, ["UDF10"] = dto.UDF10, ["UDF11"] = dto.UDF11, ["UDF12"] = dto.UDF12,
            ["UDF13"] = dto.UDF13, ["UDF14"] = dto.UDF14, ["UDF15"] = dto.UDF15,
            ["TimeReceiptScrap"] = BuildLegacyScrapRows(dto.TimeReceiptScrap),
        };

        // Only top-level entries whose value is null are dropped. Optional fields left unset are
        // omitted rather than sent as explicit nulls. Empty strings, false and 0 are not null, so
        // the defaulted keys and the scrap list always survive. Scrap rows are not stripped again
        // here, because each row was already stripped when it was built.
        return WithoutNulls(request);
    }

    /// <summary>Projects parsed scrap rows into the legacy scrap shape.</summary>
    private static List<Dictionary<string, object?>> BuildLegacyScrapRows(IReadOnlyList<TimeReceiptScrapDto>? scrap)
    {
        // A null or empty input gives an empty list instead of null. The payload then still holds
        // TimeReceiptScrap as an empty array, because WithoutNulls drops only null values.
        if (scrap == null || scrap.Count == 0)
        {
            return new List<Dictionary<string, object?>>();
        }
        // Each row is stripped on its own, so a row with only ScrapId set is sent with just that
        // key. Rows keep their input order. ScrapPercent goes out under the key "Percent". Only
        // these four fields are sent, so the row's UDF values are not part of the payload.
        return scrap.Select(row => WithoutNulls(new Dictionary<string, object?>
        {
            ["ScrapId"] = row.ScrapId,
            ["Quantity"] = row.Quantity,
            ["ScrapReason"] = row.ScrapReason,
            ["Percent"] = row.ScrapPercent,
        })).ToList();
    }

    /// <summary>
    /// Drops null-valued entries from a payload dictionary.
    /// </summary>
    public static Dictionary<string, object?> WithoutNulls(Dictionary<string, object?> raw)
        => raw.Where(kvp => kvp.Value != null).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

    /// <summary>
    /// Maps a parsed scrap DTO onto a <see cref="TimeReceiptScrapDB"/> entity
    /// belonging to the given receipt system number.
    /// </summary>
    public static TimeReceiptScrapDB FromScrapDtoToDb(int systemNumber, TimeReceiptScrapDto dto) => new()
    {
        SystemNumber = systemNumber,
        ScrapId = dto.ScrapId,
        Quantity = dto.Quantity,
        ScrapPercent = dto.ScrapPercent,
        ScrapReason = dto.ScrapReason,
        UDF1 = dto.UDF1, UDF2 = dto.UDF2, UDF3 = dto.UDF3, UDF4 = dto.UDF4,
    };

    /// <summary>
    /// Projects a scrap DB row into the public scrap DTO. Coalesces the
    /// nullable quantity column to <c>0</c>.
    /// </summary>
    public static readonly Expression<Func<TimeReceiptScrapDB, TimeReceiptScrapDto>> FromScrapDbToDto =
        db => new TimeReceiptScrapDto
        {
            SystemNumber = db.SystemNumber,
            ScrapId = db.ScrapId,
            Quantity = db.Quantity ?? 0m,
            ScrapPercent = db.ScrapPercent,
            ScrapReason = db.ScrapReason,
            UDF1 = db.UDF1, UDF2 = db.UDF2, UDF3 = db.UDF3, UDF4 = db.UDF4,
        };
}
