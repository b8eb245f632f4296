/*
 * Carries one tool-position row keyed by DocEntry, LineNumber, PosId and ToolPositionId, the same
 * four key parts as the WorkOrderRoutingTUPADB entity. It has the same resource, quantity, time,
 * costing, actual-capture, UDF and audit members. Compared with WorkOrderRoutingParallelDto, it
 * adds ToolTypeId, DrawingNumber, the determined-time and W/K time-type fields and the tool-cost
 * group. Only the key values are required and range-checked, and IsActive is a bool while the
 * entity stores an int.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

public class WorkOrderRoutingToolDto
{
    /// <summary>
    /// DocEntry must be at least 1 when validated, so 0 or a negative number fails, while the other
    /// three key parts accept 0.
    /// </summary>
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }

    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }

    [Range(0, int.MaxValue)]
    public required int PosId { get; set; }

    /// <summary>
    /// This corresponds to the entity's fourth key column WKZPOS_ID, so the four values together
    /// select a single row.
    /// </summary>
    [Range(0, int.MaxValue)]
    public required int ToolPositionId { get; set; }

    // Ressourcen
    public string? ResourceType { get; set; }

    // Position
    public int? SortPosition { get; set; }
    /// <summary>
    /// The flag defaults to false when unset, while the entity's Active column is a nullable int,
    /// so a null there has no direct counterpart here.
    /// </summary>
    public bool IsActive { get; set; }

    // Material
    public string? ToolCode { get; set; }      // WKZ_ID (FK to ToolDB)
    public string? ToolTypeId { get; set; }    // WKZTYP_ID
    public string? Description { get; set; }   // BEZ
    public string? DrawingNumber { get; set; } // ZNR

    /// <summary>
    /// Quantity is a whole number beside decimal QuantityPer, Count and Yield, following the
    /// entity's int and decimal(19,6) column types. Decimals with more than six fractional digits
    /// do not fit those columns.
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

    /// <summary>
    /// These three fields and the tool-cost group below are the members this DTO has beyond the
    /// parallel DTO.
    /// </summary>
    public int? DeterminedTime { get; set; } // BESTIMMT_ZEIT
    public string? WTimeTypeId { get; set; } // WTIMETYPE_ID
    public string? KTimeTypeId { get; set; } // KTIMETYPE_ID

    // Werkzeugkosten
    public int? CostPer { get; set; }
    /// <summary>
    /// Like CostPer, these fields carry no column comment; their names match the entity properties
    /// mapped to KOSTENJE, KST, BETRIEBSDAUER and the following columns.
    /// </summary>
    public decimal? CostCenter { get; set; }
    public decimal? OperatingDuration { get; set; }
    public decimal? OperatingTime { get; set; }
    public decimal? MaintenanceCost { get; set; }
    public decimal? MaintenanceCostPer { get; set; }
    public decimal? TimeCostGk { get; set; }
    public decimal? TimeCostVk { get; set; }
    public int? TimeCostTimePer { get; set; }
    public decimal? WTimeTypeGkPercent { get; set; }  // WTIMETYPE_GK_PZ
    public decimal? WTimeTypeVkPercent { get; set; }  // WTIMETYPE_VK_PZ
    public decimal? KTimeTypeGkPercent { get; set; }  // KTIMETYPE_GK_PZ
    public decimal? KTimeTypeVkPercent { get; set; }  // KTIMETYPE_VK_PZ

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
    /// <summary>
    /// From UDF1 on there is no length limit here, while the entity caps UDF1 to UDF4 at 100
    /// characters and UDF5 to UDF15 at 50.
    /// </summary>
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
    /// <summary>
    /// The audit values are optional, and the entity limits both user names to 25 characters.
    /// </summary>
    public string? CreatedUser { get; set; }         // ERFUSER
    public DateTime? ModifiedTimestamp { get; set; } // ANDTSTAMP
    public string? ModifiedUser { get; set; }        // ANDUSER
}
