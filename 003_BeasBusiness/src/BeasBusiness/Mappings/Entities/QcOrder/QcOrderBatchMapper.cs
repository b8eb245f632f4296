using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.QcOrder.QcOrderBatchOption;

namespace BeasBusiness.Mappings.Entities.QcOrder;

internal static class QcOrderBatchMapper
{
    /// <summary>
    /// Readable status words accepted from clients; comparisons are exact and case-sensitive.
    /// </summary>
    public const string StatusReleased = "released";
    public const string StatusNotAccessible = "notAccessible";
    public const string StatusLocked = "locked";

    /// <summary>
    /// StatusWord converted to SAP bdsStatus internal constant.
    /// </summary>
    public static readonly Expression<Func<string?, string?>> StatusWord = status =>
        status == StatusReleased ? "bdsStatus_Released" :
        status == StatusNotAccessible ? "bdsStatus_NotAccessible" :
        status == StatusLocked ? "bdsStatus_Locked" : null;

    /// <summary>
    /// Only the keys and the version are projected from the batch row; other DTO fields stay at
    /// their defaults.
    /// </summary>
    public static readonly Expression<Func<BatchNumberDB, QcOrderBatchDto>> FromDbToDto =
        db => new QcOrderBatchDto
        {
            AbsEntry = db.AbsEntry,
            ItemCode = db.ItemCode ?? "",
            DistNumber = db.DistNumber ?? "",
            Version = db.Version
        };

    /// <summary>
    /// Builds a SAP SL PATCH body.
    /// Null values (dates, status) are omitted from SAP SL body to prevent clearing existing SAP values.
    /// U_beas_selfprod is always included.
    /// </summary>
    public static Dictionary<string, object?> BuildSapSLRequest(QcOrderBatchDto dto)
    {
        // Text fields default to "" so they are always sent and can be cleared; only null dates
        // and unknown statuses are dropped by the filter below. Example: Status "Released" maps to
        // null and is omitted.
        return new Dictionary<string, object?>
        {
            ["BatchAttribute1"] = dto.Attribute1 ?? "",
            ["BatchAttribute2"] = dto.Attribute2 ?? "",
            ["AdmissionDate"] = ToSapDate(dto.AdmissionDate),
            ["ManufacturingDate"] = ToSapDate(dto.ManufacturingDate),
            ["ExpirationDate"] = ToSapDate(dto.ExpirationDate),
            ["Details"] = dto.Notes ?? "",
            ["Status"] = ToSapStatus(dto.Status),
            ["U_beas_ver"] = dto.Version ?? "",
            ["U_beas_selfprod"] = dto.SelfProduced ? "1" : "0",
        }
        .Where(kvp => kvp.Value != null)
        .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }

    /// <summary>
    /// Maps human-readable status (released/notAccessible/locked) to SAP bdsStatus constants.
    /// Any other value maps to null.
    /// </summary>
    public static string? ToSapStatus(string? status) => status switch
    {
        StatusReleased => "bdsStatus_Released",
        StatusNotAccessible => "bdsStatus_NotAccessible",
        StatusLocked => "bdsStatus_Locked",
        _ => null
    };

    /// <summary>
    /// Emits only the date part, e.g. 2024-03-05 14:30 becomes "2024-03-05"; null stays null so the
    /// key is filtered out.
    /// </summary>
    private static string? ToSapDate(DateTime? date) => date?.ToString("yyyy-MM-dd");

    /// <summary>
    /// Same "1" written for U_beas_selfprod in BuildSapSLRequest.
    /// </summary>
    public const string SelfProducedYes = "1";
    private const string SelfProducedNo = "0";
}
