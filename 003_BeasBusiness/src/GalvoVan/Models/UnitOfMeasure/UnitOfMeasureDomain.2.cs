using System;
using System.Collections.Generic;

namespace BeasBusiness.Models.UnitOfMeasure
{
    /// <summary>
    /// Conversion factor request. Callers provide the source/target UoM codes and (for
    /// cross-measurement conversions) the item-specific parameters they care about.
    /// </summary>
    public class QtyConversionRequest
    {
        public required string FromUom { get; set; }
        public required string ToUom { get; set; }

        // Dimensions
        public decimal? Length { get; set; }
        public decimal? Width { get; set; }
        public decimal? Height { get; set; }

        // Density
        public decimal? Density { get; set; }

        // UoM group in which to resolve FromUom/ToUom
        public int? UgpEntry { get; set; }

        // Quantity to convert
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// Factor is the multiplier from FromUom to ToUom and Quantity the converted amount; for
    /// example, factor 1000 turns 2.5 into 2500.
    /// </summary>
    public class QtyConversionResult
    {
        public decimal Factor { get; set; }
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// Domain model for Unit of Measure
    /// </summary>
    internal class UnitOfMeasureDomain
    {
        /// <summary>
        /// Combines the local fields with the SAP unit's entry, name and physical attributes.
        /// </summary>
        public required int UomEntry { get; set; }
        public required string UomCode { get; set; }
        public string? UomName { get; set; }
        public string? TextSingular { get; set; }
        public string? TextPlural { get; set; }
        public required decimal Decimals { get; set; }

        // MRP Rounding settings
        public int? MrpRoundingType { get; set; }
        public int? MrpRoundingDecimals { get; set; }

        // BOM Rounding settings
        public int? BomRoundingType { get; set; }
        public int? BomRoundingDecimals { get; set; }

        // SAP fields (read-only)
        public string? Locked { get; set; }
        public decimal? Length1 { get; set; }
        public decimal? Width1 { get; set; }
        public decimal? Height1 { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight1 { get; set; }

        // Audit fields
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }

        /// <summary>
        /// UoM groups from OUGP/UGP1
        /// </summary>
        internal List<BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine.UomGroupLineDomain> Groups { get; set; } = new();
    }
}
