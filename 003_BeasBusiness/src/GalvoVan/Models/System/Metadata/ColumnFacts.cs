namespace BeasBusiness.Models.System.Metadata;

/// <summary>
/// Normalised, provider-neutral facts about one database column — the
/// per-provider collectors meet here before becoming a DTO.
/// </summary>
public sealed record ColumnFacts(int? MaxLength, int? Precision, int? Scale, bool NotNull = false);
