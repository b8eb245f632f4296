/*
 * Describes one row addressed by document, line, position and parallel-position numbers, carrying
 * resource, quantity, time, costing, actual-capture, free-text UDF and audit fields. Only the four
 * key values are required and range-checked. Every other member is optional, and all are nullable
 * except IsActive. Most members carry a trailing comment naming their column. They share names
 * with the WorkOrderRoutingTUPADB entity in this folder, whose fourth key is ToolPositionId rather
 * than ParallelPositionId.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

public class WorkOrderRoutingParallelDto
{
    /// <summary>
    /// Range bounds are inclusive and are checked only when data-annotation validation runs:
    /// DocEntry 0 fails and 1 passes. The required modifier separately forces object initializers
    /// to set the value, though 0 would still compile.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }

    /// <summary>
    /// Zero is allowed for the line, position and parallel-position parts, so only negative values
    /// such as -1 fail validation.
    /// </summary>
    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }

    [Range(0, int.MaxValue)]
    public required int PosId { get; set; }

    [Range(0, int.MaxValue)]
    public required int ParallelPositionId { get; set; }

    // Ressourcen
    public string? ResourceType { get; set; }

    // Position
    public int? SortPosition { get; set; }
    /// <summary>
    /// This is a plain bool, so an unset value reads as false, while the entity stores the matching
    /// AKTIV column as a nullable int named Active.
    /// </summary>
    public bool IsActive { get; set; }

    // Material
    public string? ToolCode { get; set; }      // WKZ_ID (FK to ToolDB)
    public string? Description { get; set; }   // BEZ
    public string? BitmapId { get; set; }       // BITMAP_ID
    public int? ColorId { get; set; }           // COLOR_ID

    /// <summary>
    /// Quantity is a whole number while QuantityPer, Count and Yield are decimal, matching the
    /// entity's int and decimal(19,6) column types.
    /// </summary>
    public int? Quantity { get; set; }      // MENGE
    public decimal? SetupTime { get; set; }     // TR  
    public decimal? ProcessTime { get; set; }       // TE
    public decimal? QuantityPer { get; set; }  // MENGE_JE
    public int? QuantityTimePer { get; set; }   // MENGE_ZEITJE
    public string? AdditionalInfo { get; set; } // ZUSATZINFO

    public decimal? Count { get; set; }     // ANZAHL

    public decimal? Yield { get; set; }     // NUTZEN

    public string? TimeTypeId { get; set; } // TIMETYPE_ID

    public int? WaitTime { get; set; }  // LIEGEZEIT
    public int? WaitTimeType { get; set; } // LIEGEZEIT_TYP

    public decimal? Share { get; set; } // ANTEIL

    public int? Alternative { get; set; }   // ALTERNATIV

    public string? WorkGroupType { get; set; }  // AGTYP

    public int? OptimizedId { get; set; }    // OPTIMIZED_ID

    /// <summary>
    /// This is kept as a nullable int rather than a bool, as in the entity; AllowManualChange,
    /// CapacityPlanning and ApsView follow the same pattern.
    /// </summary>
    public int? IgnoreOwnResourcePrice { get; set; } // IgnoreOwnResourcePrice

    public int? AllowManualChange { get; set; } // ALLOW_MANUAL_CHANGE

    public decimal? QuantityScrap { get; set; } // MENGENAUSSCHUSS

    public int? CapacityPlanning { get; set; }  // KAPAPLANUNG
    public int? ApsView { get; set; }           // APSVIEW

    // Kalkulation / Rentabilität
    public decimal? MarginalCostPerMinute { get; set; }  // GRENZKOSTEN_MINUTE
    public decimal? FullCostPerMinute { get; set; }      // VOLLKOSTEN_MINUTE

    public decimal? TimeTypeGkPercent { get; set; }      // TIMETYPE_GK_PZ
    public decimal? TimeTypeVkPercent { get; set; }      // TIMETYPE_VK_PZ

    // Ist-Mengen (BDE-Erfassung)
    public decimal? GoodQuantity { get; set; }            // QUANTITY_GOOD
    public decimal? GoodQuantityRu { get; set; }          // QUANTITY_GOOD_RU
    public decimal? ScrapQuantityActual { get; set; }     // QUANTITY_SCRAP
    public decimal? ScrapQuantityActualRu { get; set; }   // QUANTITY_SCRAP_RU
    public int? ReceiptCount { get; set; }                // RECEIPT_COUNT

    // Ist-Zeiten (BDE-Erfassung)
    public decimal? WorkTime { get; set; }                // WORKTIME
    public decimal? TimeGrade { get; set; }               // ZEITGRAD
    public DateTime? StartTime { get; set; }              // ANFZEIT
    public DateTime? EndTime { get; set; }                // ENDZEIT

    // UDF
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

    // System
    public DateTime? CreatedTimestamp { get; set; }  // ERFTSTAMP
    public string? CreatedUser { get; set; }         // ERFUSER
    public DateTime? ModifiedTimestamp { get; set; } // ANDTSTAMP
    public string? ModifiedUser { get; set; }        // ANDUSER
}
