/*
 * Loads a fixed list of standard cost-type templates from a JSON resource embedded in the assembly
 * and turns each template into an OverheadCostDB row. The resource is read and deserialized once,
 * on first access to StandardCostTypes.All, and the same list is returned on every later access.
 * ToDb builds a fresh entity from a template each time it is called, and the caller supplies the
 * key, schema, designation and question. This lets one template serve any number of schemas
 * without being changed.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using BeasBusiness.Mappings.Entities.CalculationSchema;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.MasterDataHeaders;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.CalculationSchema;

/// <summary>
/// The standard cost-type template set for a calculation schema. The row data is
/// embedded as JSON (<c>StandardCostTypes.json</c>), so the templates are part of the
/// code base.
/// </summary>
internal static class StandardCostTypes
{
    /// <summary>
    /// Must equal the manifest name of the embedded JSON file. Any mismatch makes Read throw on
    /// first access.
    /// </summary>
    private const string ResourceName = "BeasBusiness.CalculationSchema.StandardCostTypes.json";

    /// <summary>
    /// Lazy runs Read at most once, with the default thread-safe mode. If Read throws, that mode
    /// caches the exception, so every later access to All throws it again.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<StandardCostTypeTemplate>> Templates =
        new(Read);

    /// <summary>
    /// Returns the cached list. Callers share one instance and receive it as read-only.
    /// </summary>
    public static IReadOnlyList<StandardCostTypeTemplate> All => Templates.Value;

    private static IReadOnlyList<StandardCostTypeTemplate> Read()
    {
        // The stream is disposed by the using declaration once deserialization has finished.
        using var stream = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException(
                $"Embedded resource {ResourceName} is missing.");

        // Deserialize returns null only when the JSON is the literal null, which is treated as an
        // error. An empty array yields an empty list and no exception.
        return JsonSerializer.Deserialize<List<StandardCostTypeTemplate>>(stream)
            ?? throw new InvalidOperationException(
                $"Embedded resource {ResourceName} is empty.");
    }
}

/// <summary>One standard cost type row (overhead cost type D/P/... ), numeric-key based.</summary>
internal sealed class StandardCostTypeTemplate
{
    /// <summary>
    /// Every property carries an explicit JsonPropertyName, so a rename in C# does not change which
    /// JSON key it reads. A missing BuchNrId deserializes as 0.
    /// </summary>
    [JsonPropertyName("BuchNrId")] public int BuchNrId { get; init; }
    [JsonPropertyName("SortOrder")] public int? SortOrder { get; init; }
    /// <summary>
    /// The four required text properties make deserialization fail with a JsonException when a
    /// template object lacks one of them.
    /// </summary>
    [JsonPropertyName("Designation")] public required string Designation { get; init; }
    [JsonPropertyName("Question")] public required string Question { get; init; }
    [JsonPropertyName("DesignationEnglish")] public required string DesignationEnglish { get; init; }
    [JsonPropertyName("QuestionEnglish")] public required string QuestionEnglish { get; init; }
    /// <summary>
    /// Type is non-nullable, so a template without a Type key is read as 0.
    /// </summary>
    [JsonPropertyName("Type")] public short Type { get; init; }
    [JsonPropertyName("Value")] public decimal? Value { get; init; }
    [JsonPropertyName("MarginalCostPercent")] public decimal? MarginalCostPercent { get; init; }
    [JsonPropertyName("FullCostPercent")] public decimal? FullCostPercent { get; init; }
    [JsonPropertyName("MarketCostPercent")] public decimal? MarketCostPercent { get; init; }
    [JsonPropertyName("MarginalCostValue")] public decimal? MarginalCostValue { get; init; }
    [JsonPropertyName("FullCostValue")] public decimal? FullCostValue { get; init; }
    [JsonPropertyName("MarketCostValue")] public decimal? MarketCostValue { get; init; }
    [JsonPropertyName("MarginalCostPerPiece")] public decimal? MarginalCostPerPiece { get; init; }
    [JsonPropertyName("FullCostPerPiece")] public decimal? FullCostPerPiece { get; init; }
    [JsonPropertyName("PercentReference")] public int? PercentReference { get; init; }
    [JsonPropertyName("PercentReferenceToFixed")] public int? PercentReferenceToFixed { get; init; }
    [JsonPropertyName("PercentDiscountSurcharge")] public int? PercentDiscountSurcharge { get; init; }
    [JsonPropertyName("AccountDebit")] public int? AccountDebit { get; init; }
    [JsonPropertyName("AccountMarginalCost")] public string? AccountMarginalCost { get; init; }
    [JsonPropertyName("AccountFullCost")] public string? AccountFullCost { get; init; }
    [JsonPropertyName("AccountManufacturing")] public string? AccountManufacturing { get; init; }
    [JsonPropertyName("AccountWip")] public string? AccountWip { get; init; }
    [JsonPropertyName("UDF1")] public string? UDF1 { get; init; }
    [JsonPropertyName("UDF2")] public string? UDF2 { get; init; }
    [JsonPropertyName("UDF3")] public string? UDF3 { get; init; }
    [JsonPropertyName("UDF4")] public string? UDF4 { get; init; }
    [JsonPropertyName("SumRange")] public short? SumRange { get; init; }
    [JsonPropertyName("Reference")] public short? Reference { get; init; }
    [JsonPropertyName("TimeTypeIdOrGroup")] public string? TimeTypeIdOrGroup { get; init; }
    [JsonPropertyName("PrecalculationDefault")] public string? PrecalculationDefault { get; init; }
    [JsonPropertyName("Bitmap")] public string? Bitmap { get; init; }
    [JsonPropertyName("Color")] public int? Color { get; init; }
    [JsonPropertyName("SaveAs")] public int? SaveAs { get; init; }
    [JsonPropertyName("Price1")] public decimal? Price1 { get; init; }
    [JsonPropertyName("Price2")] public decimal? Price2 { get; init; }
    [JsonPropertyName("Price3")] public decimal? Price3 { get; init; }
    [JsonPropertyName("Price4")] public decimal? Price4 { get; init; }
    [JsonPropertyName("CalculateInPrecalculation")] public int? CalculateInPrecalculation { get; init; }
    [JsonPropertyName("CalculateInPostcalculation")] public int? CalculateInPostcalculation { get; init; }
    [JsonPropertyName("TimeTarget")] public decimal? TimeTarget { get; init; }
    [JsonPropertyName("TimeActual")] public decimal? TimeActual { get; init; }
    [JsonPropertyName("SumPriceType")] public string? SumPriceType { get; init; }
    [JsonPropertyName("VisibleTime")] public string? VisibleTime { get; init; }

    /// <summary>
    /// The template's own BuchNrId, Designation, Question and English variants are not copied. Key
    /// and texts come from the parameters, while every other value is taken from the template as it
    /// stands.
    /// </summary>
    public OverheadCostDB ToDb(int buchNrId, string schemaId, string designation, string question) => new()
    {
        BuchNrId = buchNrId,
        SchemaId = schemaId,
        SortOrder = SortOrder,
        Designation = designation,
        Question = question,
        Type = Type,
        Value = Value,
        MarginalCostPercent = MarginalCostPercent,
        FullCostPercent = FullCostPercent,
        MarketCostPercent = MarketCostPercent,
        MarginalCostValue = MarginalCostValue,
        FullCostValue = FullCostValue,
        MarketCostValue = MarketCostValue,
        MarginalCostPerPiece = MarginalCostPerPiece,
        FullCostPerPiece = FullCostPerPiece,
        PercentReference = PercentReference,
        PercentReferenceToFixed = PercentReferenceToFixed,
        PercentDiscountSurcharge = PercentDiscountSurcharge,
        AccountDebit = AccountDebit,
        AccountMarginalCost = AccountMarginalCost,
        AccountFullCost = AccountFullCost,
        AccountManufacturing = AccountManufacturing,
        AccountWip = AccountWip,
        UDF1 = UDF1,
        UDF2 = UDF2,
        UDF3 = UDF3,
        UDF4 = UDF4,
        SumRange = SumRange,
        Reference = Reference,
        TimeTypeIdOrGroup = TimeTypeIdOrGroup,
        PrecalculationDefault = PrecalculationDefault,
        Bitmap = Bitmap,
        Color = Color,
        SaveAs = SaveAs,
        Price1 = Price1,
        Price2 = Price2,
        Price3 = Price3,
        Price4 = Price4,
        CalculateInPrecalculation = CalculateInPrecalculation,
        CalculateInPostcalculation = CalculateInPostcalculation,
        TimeTarget = TimeTarget,
        TimeActual = TimeActual,
        SumPriceType = SumPriceType,
        VisibleTime = VisibleTime,
    };
}
