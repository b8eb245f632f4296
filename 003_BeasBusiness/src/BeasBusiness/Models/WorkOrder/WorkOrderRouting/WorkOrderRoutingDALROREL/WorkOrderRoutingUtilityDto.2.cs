/*
 * Describes one tool or resource line attached to a work order operation, with the BEAS_FTPOS_REL
 * fields named in the per-property notes. The four required key parts must all be set in the
 * initializer. Their Range attributes are checked wherever DataAnnotations validation runs. Every
 * other field is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL
{
    /// <summary>
    /// Asocijativna struktura za povezivanje operacija i alata.
    /// Pun PK = DocEntry + LineNumber + PosId + UtilityPositionId.
    /// </summary>
    public class WorkOrderRoutingUtilityDto
    {
        /// <summary>
        /// DocEntry must be at least 1, while LineNumber, PosId and UtilityPositionId accept 0. A
        /// negative value in any key part fails validation; for example, PosId -1 is rejected.
        /// </summary>
        [Range(1, int.MaxValue)]
        public required int DocEntry { get; set; } // PK
        [Range(0, int.MaxValue)]
        public required int LineNumber { get; set; } // PK, BEAS_FTPOS.BELPOS_ID
        [Range(0, int.MaxValue)]
        public required int PosId { get; set; } // PK, operacija
        [Range(0, int.MaxValue)]
        public required int UtilityPositionId { get; set; } // PK (komponenta) - FTPOS_REL.POS_ID

        public string? ResourceType { get; set; } // BEAS_FTPOS_REL.RESSOURCENART
        public int? SortPosition { get; set; } // BEAS_FTPOS_REL.SORTIERUNG
        /// <summary>
        /// The property is a non-nullable bool, so an object created without setting it holds
        /// false.
        /// </summary>
        public bool IsActive { get; set; } // BEAS_FTPOS_REL.INAKTIV

        public string? ToolCode { get; set; }// BEAS_FTPOS_REL.RES_ID
        public string? ToolTypeId { get; set; }// BEAS_FTPOS_REL.ARTIKELTYP_ID
        public string? Description { get; set; }// BEAS_FTPOS_REL.BEZEICHNUNG
        public string? DrawingNumber { get; set; }// BEAS_FTPOS_REL.ZNR
        /// <summary>
        /// Quantity is a whole number here, while QuantityPer, Count, Yield and Share are decimals,
        /// so fractional amounts only fit those fields.
        /// </summary>
        public int? Quantity { get; set; }// BEAS_FTPOS_REL.MENGE
        public decimal? SetupTime { get; set; }// BEAS_FTPOS_REL.RUESTZEIT
        public decimal? ProcessTime { get; set; }// BEAS_FTPOS_REL.DAUER
        public decimal? QuantityPer { get; set; }// BEAS_FTPOS_REL.MENGE_SATZ
        /// <summary>
        /// QuantityTimePer is an int, while QuantityPer just above it is a decimal.
        /// </summary>
        public int? QuantityTimePer { get; set; }// BEAS_FTPOS_REL.MENG_ZT_SATZ
        public string? AdditionalInfo { get; set; }// BEAS_FTPOS_REL.ZUSATZTEXT

        public decimal? Count { get; set; }// BEAS_FTPOS_REL.ANZAHL 
        public decimal? Yield { get; set; }// BEAS_FTPOS_REL.GUT 
        public string? TimeTypeId { get; set; }// BEAS_FTPOS_REL.ZEITTYP_ID 
        public int? WaitTime { get; set; } // BEAS_FTPOS_REL.WARTEZE
        public int? WaitTimeType { get; set; } //BEAS_FTPOS_REL.WARTE_ZTYP 
        public decimal? Share { get; set; } // BEAS_FTPOS_REL.ANTEIL 
        public int? Alternative { get; set; } //BEAS_FTPOS_REL.ALTERNAT 
        public string? WorkGroupType { get; set; } //BEAS_FTPOS_REL.AP_TYP 
        public int? OptimizedId { get; set; } //BEAS_FTPOS_REL.OPT_Id 
        /// <summary>
        /// Option fields like this one are nullable ints rather than bools, so null stays distinct
        /// from 0.
        /// </summary>
        public int? IgnoreOwnResourcePrice { get; set; } //BEAS_FTPOS_REL.EIG_PREIS_IGNORIEREN 
        public int? AllowManualChange { get; set; } //BEAS_FTPOS_REL.MANU_AENDERBAR 
        public decimal? QuantityScrap { get; set; } // BEAS_FTPOS_REL.MENGE_AUSS 
        public int? CapacityPlanning { get; set; } //BEAS_FTPOS_REL.KAPAZ_EINPLANEN 
        public int? ApsView { get; set; } // BEAS_FTPOS_REL.APS_VIEW 
        /// <summary>
        /// Cost rates per minute are decimals, and nothing here converts them, so they pass through
        /// as given.
        /// </summary>
        public decimal? MarginalCostPerMinute { get; set; } // BEAS_FTPOS_REL.KOSTEN_GR 
        public decimal? FullCostPerMinute { get; set; } //BEAS_FTPOS_REL.KOSTEN_VK 
        public decimal? TimeTypeGkPercent { get; set; } //BEAS_FTPOS_REL.GKUIPRO 
        public decimal? TimeTypeVkPercent { get; set; } //BEAS_FTPOS_REL.VKUIPRO 
        /// <summary>
        /// UDF1 to UDF15 are free text with no length limit on this class, unlike the 100-character
        /// limit on the position entity.
        /// </summary>
        public string? UDF1 { get; set; } // BEAS_FTPOS_REL.UDF1 
        public string? UDF2 { get; set; } //BEAS_FTPOS_REL.UDF2 
        public string? UDF3 { get; set; } // BEAS_FTPOS_REL.UDF3 
        public string? UDF4 { get; set; } // BEAS_FTPOS_REL.UDF4 
        public string? UDF5 { get; set; } //BEAS_FTPOS_REL.UDF5 
        public string? UDF6 { get; set; } // BEAS_FTPOS_REL.UDF6 
        public string? UDF7 { get; set; } //BEAS_FTPOS_REL.UDF7 
        public string? UDF8 { get; set; } //BEAS_FTPOS_REL.UDF8 
        public string? UDF9 { get; set; } // BEAS_FTPOS_REL.UDF9 
        public string? UDF10 { get; set; } // BEAS_FTPOS_REL.UDF10 
        public string? UDF11 { get; set; } //BEAS_FTPOS_REL.UDF11 
        public string? UDF12 { get; set; } //BEAS_FTPOS_REL.UDF12 
        public string? UDF13 { get; set; } //BEAS_FTPOS_REL.UDF13 
        public string? UDF14 { get; set; } // BEAS_FTPOS_REL.UDF14 
        public string? UDF15 { get; set; } // BEAS_FTPOS_REL.UDF15 
        /// <summary>
        /// Audit stamps are ordinary settable properties with no default value.
        /// </summary>
        public DateTime? CreatedTimestamp { get; set; } // BEAS_FTPOS_REL.ERFTSTAMP 
        public string? CreatedUser { get; set; } // BEAS_FTPOS_REL.ERFUSER 
        public DateTime? ModifiedTimestamp { get; set; } // BEAS_FTPOS_REL.ANDTSTAMP 
        public string? ModifiedUser { get; set; } // BEAS_FTPOS_REL.ANDUSER 


    }
}
