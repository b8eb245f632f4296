/*
 * Returns a QC order line to callers. It copies each QcOrderLineDB column except ModifiedTimestamp
 * and ModifiedUser, leaves out the QcOrder navigation and all validation attributes, and adds
 * BatchReleaseError.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderLine;

public class QcOrderLineDto
{
    /// <summary>
    /// The four key parts are required members, so every object initializer must set them; together
    /// they identify one QcOrderLineDB row.
    /// </summary>
    public required string ChargeId { get; set; }
    public required int DocumentNumber { get; set; }
    public required string NodeId { get; set; }
    public required int PositionId { get; set; }

    public int? DocEntry { get; set; }
    public string? PositionText { get; set; }
    public int? SortId { get; set; }
    public string? QualityStandardId { get; set; }
    public string? Description { get; set; }

    public int? ProductionDocEntry { get; set; }
    public int? ProductionPositionId { get; set; }
    public int? ProductionPosId { get; set; }
    public int? ProductionMeasurement { get; set; }

    public decimal? MinValue { get; set; }
    public decimal? MaxValue { get; set; }
    public decimal? TargetValue { get; set; }
    public string? QcPickList { get; set; }
    public string? UnitOfMeasure { get; set; }
    public decimal? MeasuredValue { get; set; }
    public string? MeasuredValueText { get; set; }
    public int? ManualRelease { get; set; }
    public string? Bitmap { get; set; }
    public int? ColorId { get; set; }
    public string? Ok { get; set; }
    public string? Type { get; set; }
    public string? ToolId { get; set; }
    public string? Relevant { get; set; }
    public string? PrintFlag { get; set; }
    public string? GroupId { get; set; }

    /// <summary>
    /// All fifteen UDF slots are returned here, although the definition DTO accepts only the first
    /// four.
    /// </summary>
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

    public string? Image1 { get; set; }
    public string? Image2 { get; set; }
    public string? Image3 { get; set; }
    public string? BlockReason { get; set; }
    public string? BlockReasonId { get; set; }
    public string? ValuationId { get; set; }
    public string? ValuationText { get; set; }
    public string? MeasurementPersonId { get; set; }
    public string? MeasurementPersonName { get; set; }
    public string? MeasurementStationId { get; set; }
    public DateTime? MeasurementDate { get; set; }
    public int? ReleaseAutomatic { get; set; }
    /// <summary>
    /// Callers read Release as int? here but send it as bool? through QcOrderLineUpdateDto.
    /// </summary>
    public int? Release { get; set; }
    public string? ReleasePersonId { get; set; }
    public string? ReleasePersonName { get; set; }
    public string? ReleaseStationId { get; set; }
    public DateTime? ReleaseDate { get; set; }
    /// <summary>
    /// BatchReleaseError has no column on QcOrderLineDB, so it is not filled from the row and stays
    /// null unless code sets it.
    /// </summary>
    public string? BatchReleaseError { get; set; }
}
