/*
 * Holds an item's master data as an internal model and checks one business rule on it: which
 * Disposition codes fit the item's procurement method. Validate uses ProcurementMethod to pick one
 * of two static code lists. It throws a ValidationException that names the Disposition member when
 * the value is not in the chosen list. No property is read or changed anywhere else in the class,
 * so the only order rule is to set both properties before calling Validate.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace BeasBusiness.Models.Item
{
    internal class ItemDomain
    {
        public string ItemCode { get; set; }
        public int? Series { get; set; }
        public string ItemName { get; set; }
        public string ForeignName { get; set; }
        public string MatchCode { get; set; }
        public short? ItemsGroupCode { get; set; }
        public string BarCode { get; set; }
        public short? FirmCode { get; set; }
        public decimal? OnHand { get; set; }
        public decimal? IsCommitted { get; set; }
        public decimal? OnOrder { get; set; }
        public string InventoryUoMCode { get; set; }
        /// <summary>
        /// Blank or exactly "B" makes Validate use the Buy list. The comparison is case-sensitive
        /// and untrimmed, so "b" or " B" select the Make list instead.
        /// </summary>
        public string ProcurementMethod { get; set; }
        public string TreeType { get; set; }
        public string DefaultWarehouse { get; set; }
        public string PreferredVendor { get; set; }
        public int? LeadTime { get; set; }
        public int? ToleranceDays { get; set; }
        public decimal? AvgPrice { get; set; }
        public decimal? NetWeight { get; set; }
        public string ManageBatchNumbers { get; set; }
        public string ManageSerialNumbers { get; set; }
        public string Valid { get; set; }
        public DateTime? ActiveFrom { get; set; }
        public DateTime? ActiveTo { get; set; }
        public string ActiveRemarks { get; set; }
        public string Frozen { get; set; }
        public DateTime? InactiveFrom { get; set; }
        public DateTime? InactiveTo { get; set; }
        public string InactiveRemarks { get; set; }
        public string ItemRemarks { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string PictureName { get; set; }

        public string SellItem { get; set; }   
        public string PurchaseItem { get; set; }  
        public string InventoryItem { get; set; }  
        public string PlanningSystem { get; set; }  
        public string IssueMethod { get; set; }   
        public string Phantom { get; set; }
        public decimal? MinOrderQuantity { get; set; }
        public decimal? OrderMultiple { get; set; }
        public decimal? ReorderQuantity { get; set; }
        public string SetGlAccountsBy { get; set; }
        public string ValuationMethod { get; set; }
        public string ManageInventoryByWarehouse { get; set; }
        public string CountingUoM { get; set; }
        public decimal? ItemsPerCountingUnit { get; set; }
        public decimal? MinInventory { get; set; }
        public decimal? MaxInventory { get; set; }
        public string PurchaseUoM { get; set; }
        public string SalesUoM { get; set; }

        public string ScrapTableCode { get; set; }
        public decimal? Scrap { get; set; }
        public string IVersionCode { get; set; }
        public string RawMaterialCode { get; set; }
        public string MaterialGroupCode { get; set; }
        public string WareHouseRuleCode { get; set; }
        public string CalculationSchemaCode { get; set; }
        public decimal? LotSize { get; set; }
        public decimal? CalcLotSize { get; set; }
        public decimal? CalcLotSizeProductionUnit { get; set; }
        public string DinStandard { get; set; }
        public string DrawingNumber { get; set; }
        public int? BeasLeadTime { get; set; }
        /// <summary>
        /// Validate checks this against BuyBreakdowns or MakeBreakdowns, and a blank value skips
        /// the check.
        /// </summary>
        public string Disposition { get; set; }

        public string ResponsiblePerson { get; set; }
        public string CostCenter { get; set; }
        public int? LotSizeProductionUoM { get; set; }
        public string ProductionUoM { get; set; }
        public string BatchSerialDetermination { get; set; }
        public string ProductionRelease { get; set; }
        public string MPS { get; set; }
        public int? Priority { get; set; }
        public decimal? SpecificGravity { get; set; }
        public decimal? GrossWeight { get; set; }
        public string CountryOfOrigin { get; set; }
        public decimal? ShelfLife { get; set; }
        public string ExpirationDefinitionCode { get; set; }
        public decimal? CalculationPrice { get; set; }
        public int? VersionControl { get; set; }
        public string Accumulation { get; set; }

        /// <summary>
        /// Codes allowed for Buy items. Contains compares ordinally, so "k" fails.
        /// </summary>
        private static readonly string[] BuyBreakdowns = { "K", "T" };
        /// <summary>
        /// Codes allowed for every other procurement method. K is in both lists, so it passes
        /// whatever ProcurementMethod holds.
        /// </summary>
        private static readonly string[] MakeBreakdowns = { "K", "B", "A", "S", "V", "O" };

        /// <summary>Validates the item according to business rules. Throws ValidationException if invalid.</summary>
        public void Validate()
        {
            // Null, empty or whitespace-only means no breakdown is set, so there is nothing to
            // check and the item passes.
            if (string.IsNullOrWhiteSpace(Disposition))
                return;

            // A blank ProcurementMethod counts as Buy, so an item without one gets the narrower
            // list.
            var isBuy = string.IsNullOrWhiteSpace(ProcurementMethod) || ProcurementMethod == "B";
            var allowed = isBuy ? BuyBreakdowns : MakeBreakdowns;

            // Example: with ProcurementMethod null and Disposition "B", BuyBreakdowns is chosen,
            // and "B" is not among K, T. The message then reads "Breakdown 'B' is not allowed for
            // a Buy item. Allowed values: K, T.", with Disposition as both member name and value.
            // Surrounding spaces are not trimmed, so " K" also throws.
            if (!allowed.Contains(Disposition))
                throw new ValidationException(new ValidationResult(
                    $"Breakdown '{Disposition}' is not allowed for a {(isBuy ? "Buy" : "Make")} item. Allowed values: {string.Join(", ", allowed)}.",
                    new[] { nameof(Disposition) }), null, Disposition);
        }
    }
}
