using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Item.ItemMaterial;

/// <summary>
/// One BEAS material operation (RSMA) on a BOM root (OITT), ordered by position. Each material is its
/// own resource (like business partners), so the full shape is exposed — including the component
/// header's own Norm/Text/Component Information plus the info fields carried over from the SAP item
/// (Quantity/Unit/Scrap and — for a documentary material — Drawing No./Version).
/// </summary>
public class ItemMaterialDto
{
    /// <summary>FK → OITT.Code.</summary>
    [MinLength(1)] public required string ItemCode { get; set; }
    /// <summary>Operation position; editable (a create proposes MAX+10). PK with ItemCode.</summary>
    [Range(1, int.MaxValue)] public required int PositionId { get; set; }
    /// <summary>Free-text position number (RSMA.InfoTxt).</summary>
    public string? PositionText { get; set; }
    /// <summary>
    /// Maps to a database flag; the DTO exposes it as a bool.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>Material SAP item code. Null for a documentary material (free-text description only).</summary>
    public string? MaterialCode { get; set; }
    /// <summary>The reservation/free-text description. For a SAP material this is RSMA.Comments (null = the SAP item's own description); for a documentary material it's required and always RSMA.Comments.</summary>
    public string? MaterialDescription { get; set; }
    /// <summary>Read-only. The description actually shown: RSMA.Comments when set, else the SAP item's own description.</summary>
    public string? ResolvedDescription { get; set; }
    /// <summary>Read-only. OITM.U_beas_zeichnungsnr (Drawing No.) resolved for display — not on the RSMA row itself.</summary>
    public string? ResolvedDrawingNumber { get; set; }
    /// <summary>Drawing version text. For a documentary material this is the RSMA.UDF8 raw value; for a SAP material it's metadata shown read-only.</summary>
    public string? Version { get; set; }

    /// <summary>
    /// Together with InputUnit and InputFactor these describe the quantity entered for the
    /// material; null means not set on the row.
    /// </summary>
    public decimal? InputQuantity { get; set; }
    [StringLength(20)] public string? InputUnit { get; set; }
    /// <summary>Input Factor — quantity per component unit.</summary>
    public decimal? InputFactor { get; set; }
    /// <summary>Editable with the UoM, like <see cref="InputUnit"/>. Non-nullable, defaults to 0 (RSMA.InDec is NOT NULL).</summary>
    public int InputUnitDecimals { get; set; }
    /// <summary>Fixed scrap per base unit (RSMA.Scrap). Not sent by the client — owned by the BEAS service; shown read-only.</summary>
    public decimal? ScrapFixedQty { get; set; }
    /// <summary>Proportional scrap, percent (RSMA.ScrapPerc). Not sent by the client — owned by the BEAS service; shown read-only.</summary>
    public decimal? ScrapPercentage { get; set; }
    /// <summary>RSMA.Camo — a single SMALLINT operation number; one linked operation per material operation.</summary>
    public int? LinkedOperation { get; set; }

    /// <summary>Raw 26-character 'J'/'N' flag string (RSMA.ImpVar). Not serialized; <see cref="Variants"/> is the API-facing form.</summary>
    [JsonIgnore, NotMapped] internal string? VariantsRaw { get; set; }
    /// <summary>The 26-slot variant selection, A–Z in order; a slot is set where the raw flag is 'J'. Stored in <see cref="VariantsRaw"/>.</summary>
    public bool[] Variants
    {
        // An empty or null raw string reads as 26 unset slots; a short one is padded with 'N', so
        // "JN" gives A set and B–Z clear, and anything past 26 characters is ignored.
        get => string.IsNullOrEmpty(VariantsRaw)
            ? new bool[26]
            : VariantsRaw.PadRight(26, 'N').Take(26).Select(c => c == 'J').ToArray();
        set
        {
            // A null array leaves the stored flags untouched rather than clearing them, so
            // omitting the property on the wire keeps the current selection.
            if (value is null) return;
            var chars = new char[26];
            // Always writes exactly 26 characters: a shorter array fills the rest with 'N' and
            // entries past index 25 are dropped, so [true] stores "J" followed by 25 'N'.
            for (var i = 0; i < 26; i++) chars[i] = i < value.Length && value[i] ? 'J' : 'N';
            VariantsRaw = new string(chars);
        }
    }

    /// <summary>Origin location for the rows created per variant at release time.</summary>
    public string? WhsCode { get; set; }
    public string? BinCode { get; set; }

    /// <summary>
    /// Kept separate from ResolvedDrawingNumber, which is looked up from the SAP item for display.
    /// </summary>
    public string? DrawingNumber { get; set; }
    public string? MaterialMatchcode { get; set; }

    /// <summary>RSMA.Rounding — 0/1/2 = none/up/down. Raw SMALLINT, not a parsed enum.</summary>
    public int? RoundingType { get; set; }
    public int? RoundingDecimals { get; set; }
    /// <summary>
    /// Dimensions are optional; null means not recorded rather than zero.
    /// </summary>
    public decimal? Length { get; set; }
    public decimal? Width { get; set; }
    public decimal? Height { get; set; }
    /// <summary>Free text.</summary>
    public string? Info { get; set; }
    public string? AdditionalText { get; set; }
    /// <summary>
    /// Either bound may be null, leaving that side of the validity window open.
    /// </summary>
    public DateTime? ValidDateFrom { get; set; }
    public DateTime? ValidDateTo { get; set; }
    /// <summary>Validity version range (RSMA.IVersFrom/IVersTo + IVersInf) — not the drawing Version.</summary>
    public string? IVersionFrom { get; set; }
    public string? IVersionTo { get; set; }
    public string? IVersionRange { get; set; }
    public bool OnlyReservationBooking { get; set; }
    public bool DontPostScrap { get; set; }
    /// <summary>Planning-method discriminator (RSMA.Plan: 0 = Planned Operation, 1 = Material, 2 = Work, 3 = Time/Cycle) — independent of the documentary-vs-SAP split, which rests on RSMA.ItemCode alone.</summary>
    public int? PlanningMethod { get; set; }
    public string? BitmapName { get; set; }
    public int? ColorId { get; set; }
    /// <summary>SAP marks 0 (plain item) or 2 (documentary). Owned by the BEAS service, not the UI. Not sent by the client; shown read-only.</summary>
    public int? NonSynchronized { get; set; }
    /// <summary>Inventory quantities — owned by the inventory movements, not by master-data editing, so the BEAS service never writes them on update. Not client-settable.</summary>
    public decimal StockQuantity { get; set; }
    public decimal ConsumptionQuantity { get; set; }
    /// <summary>Quantity per — owned by the inventory movements. Not sent by the client; shown read-only.</summary>
    public decimal? QuantityPer { get; set; }
    /// <summary>Entry curve — read-only for now. On the wire so it isn't dropped on save.</summary>
    public string? Formula { get; set; }
    /// <summary>CAFT link — read-only for now. On the wire so it isn't dropped on save.</summary>
    public string? CaftInfo { get; set; }
    /// <summary>RSMA.UnitIn — read-only, references OUOM. Not sent by the client; shown read-only.</summary>
    public int? UnitIn { get; set; }
    /// <summary>RSMA.Scripts — read-only for now.</summary>
    public string? Scripts { get; set; }
    /// <summary>RSMA.ExpandId — read-only for now.</summary>
    public string? ExpandId { get; set; }
    /// <summary>RSMA.AlterMat — a manual alternative-material code.</summary>
    public string? AlternativeMaterial { get; set; }
    /// <summary>RSMA.U_beas_version — the drawing's internal version. Not sent by the client; shown read-only.</summary>
    public string? BeasVersion { get; set; }
    /// <summary>RSMA.U_beas_restchargeoff — not editable by the client; owned by the BEAS service.</summary>
    public decimal? RestChargeOff { get; set; }
    /// <summary>RSMA.U_beas_sortid — not editable by the client.</summary>
    public int? SortId { get; set; }
    /// <summary>RSMA.U_beas_useowndesc — always false for a documentary line; for a SAP material, true when <see cref="MaterialDescription"/> is set to override the SAP item's own description.</summary>
    public bool UseOwnDescription { get; set; }
    /// <summary>RSMA.U_beas_shortvariant.</summary>
    public string? ShortVariant { get; set; }
    /// <summary>RSMA.U_beas_bddoption — owned by the BEAS service, not editable here.</summary>
    public string? BbdOption { get; set; }
    /// <summary>
    /// Fifteen free user-defined fields passed through unchanged; UDF8 also carries the drawing
    /// Version for a documentary material.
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

    /// <summary>
    /// Audit stamps; not validated here.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
