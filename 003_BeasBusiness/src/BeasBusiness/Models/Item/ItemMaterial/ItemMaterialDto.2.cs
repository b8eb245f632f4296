/*
 * Carries one material position of an item, identified by ItemCode and PositionId, with
 * quantities, units, scrap, rounding, dimensions, validity dates, variant flags and audit fields.
 * Validation rejects an empty ItemCode, a PositionId below 1 and an InputUnit longer than 20
 * characters. Variants is the only property with logic: it converts between the character string
 * in VariantsRaw and a fixed array of 26 booleans. VariantsRaw is hidden from JSON and from EF
 * mapping, so only Variants appears in serialized output.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Item.ItemMaterial;

public class ItemMaterialDto
{
    [MinLength(1)]
    public required string ItemCode { get; set; }

    [Range(1, int.MaxValue)]
    public required int PositionId { get; set; }

    public string? PositionText { get; set; }

    public bool IsActive { get; set; }

    public string? MaterialCode { get; set; }

    public string? MaterialDescription { get; set; }

    public string? ResolvedDescription { get; set; }

    public string? ResolvedDrawingNumber { get; set; }

    public string? Version { get; set; }

    public decimal? InputQuantity { get; set; }

    [StringLength(20)]
    public string? InputUnit { get; set; }

    public decimal? InputFactor { get; set; }

    public int InputUnitDecimals { get; set; }

    public decimal? ScrapFixedQty { get; set; }

    public decimal? ScrapPercentage { get; set; }

    public int? LinkedOperation { get; set; }

    // Raw 'J'/'N' character string as stored. Neither mapped nor serialized; the public surface is
    // the Variants property below.
    [JsonIgnore]
    [NotMapped]
    internal string? VariantsRaw { get; set; }

    // Variant activation as bool[26]. Shorter stored values are padded with 'N', longer input
    // arrays are truncated to 26 entries.
    public bool[] Variants
    {
        get
        {
            // Example: a raw value of "JNJ" is padded to 26 characters, giving true at positions 0
            // and 2 and false everywhere else; a raw value longer than 26 is cut to its first 26
            // characters. Only an exact 'J' reads as true, so any other character, lowercase
            // included, reads as false.
            if (!string.IsNullOrEmpty(VariantsRaw))
                return VariantsRaw.PadRight(26, 'N').Take(26).Select(static c => c == 'J').ToArray();
            // A null or empty raw value reads as 26 false entries.
            return new bool[26];
        }
        set
        {
            // Assigning null is ignored and leaves VariantsRaw unchanged.
            if (value is null) return;
            char[] chars = new char[26];
            // Entries past the end of a short input become 'N'; for example, [true] gives 'J'
            // followed by 25 'N'.
            for (int i = 0; i < 26; i++) chars[i] = i < value.Length && value[i] ? 'J' : 'N';
            // Always writes exactly 26 characters, so reading and then writing Variants normalises
            // a stored value of any other length.
            VariantsRaw = new string(chars);
        }
    }

    public string? WhsCode { get; set; }

    public string? BinCode { get; set; }

    public string? DrawingNumber { get; set; }

    public string? MaterialMatchcode { get; set; }

    public int? RoundingType { get; set; }

    public int? RoundingDecimals { get; set; }

    public decimal? Length { get; set; }

    public decimal? Width { get; set; }

    public decimal? Height { get; set; }

    public string? Info { get; set; }

    public string? AdditionalText { get; set; }

    public DateTime? ValidDateFrom { get; set; }

    public DateTime? ValidDateTo { get; set; }

    public string? IVersionFrom { get; set; }

    public string? IVersionTo { get; set; }

    public string? IVersionRange { get; set; }

    public bool OnlyReservationBooking { get; set; }

    public bool DontPostScrap { get; set; }

    public int? PlanningMethod { get; set; }

    public string? BitmapName { get; set; }

    public int? ColorId { get; set; }

    public int? NonSynchronized { get; set; }

    public decimal StockQuantity { get; set; }

    public decimal ConsumptionQuantity { get; set; }

    public decimal? QuantityPer { get; set; }

    public string? Formula { get; set; }

    public string? CaftInfo { get; set; }

    public int? UnitIn { get; set; }

    public string? Scripts { get; set; }

    public string? ExpandId { get; set; }

    public string? AlternativeMaterial { get; set; }

    public string? BeasVersion { get; set; }

    public decimal? RestChargeOff { get; set; }

    public int? SortId { get; set; }

    public bool UseOwnDescription { get; set; }

    public string? ShortVariant { get; set; }

    public string? BbdOption { get; set; }

    /// <summary>
    /// Fifteen free-text slots with no validation of their own.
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

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
