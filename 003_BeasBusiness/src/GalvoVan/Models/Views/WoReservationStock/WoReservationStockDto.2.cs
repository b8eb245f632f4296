/*
 * Holds one stock entry for work-order reservation, identified by item, warehouse, bin, RFID and
 * system number. Alongside it are batch attributes, descriptive texts, dates, and available,
 * reserved and assigned quantities split into batch, LUID and detail levels.
 */
using System;

namespace BeasBusiness.Models.Views.WoReservationStock
{
    /// <summary>
    /// DTO for SQL view V_BEAS_WO_RESERVATION_STOCK.
    /// Maps the view to a domain object for application use.
    /// </summary>
    public class WoReservationStockDto
    {
        public required string ItemCode { get; set; }
        public required string WarehouseCode { get; set; }
        public required string BinCode { get; set; }
        public required string Rfid { get; set; }
        /// <summary>
        /// Being required, an object initializer must assign it, so the 0 initializer only survives
        /// creation that skips required-member checks, such as reflection.
        /// </summary>
        public required int SysNumber { get; set; } = 0;

        // Attributes
        public string? BatchNumber { get; set; }
        public string? DistNumber { get; set; }
        public string? Version { get; set; }

        // Nullable since warehouse doesn't exist in OWHS, if it was deleted
        public string? WarehouseName { get; set; }

        /// <summary>
        /// Descriptive and info fields are optional strings.
        /// </summary>
        public string? ItemDescription { get; set; }
        public string? DrawingNumber { get; set; }
        public string? UnitOfMeasure { get; set; }
        public string? Info1 { get; set; }
        public string? Info2 { get; set; }
        public string? Info3 { get; set; }
        public string? Location { get; set; } // OSRN.Location

        // Dates
        public DateTime? ProductionDate { get; set; }
        /// <summary>
        /// All three dates are nullable.
        /// </summary>
        public DateTime? DeliveryDate { get; set; }
        public DateTime? ShelfLifeDate { get; set; }

        // Calculated quantities
        public decimal Available { get; set; }
        /// <summary>
        /// The Available total and its three level breakdowns are separate non-nullable fields
        /// reading 0 when unset; nothing here checks that they add up.
        /// </summary>
        public decimal AvailableBatchLevel { get; set; }
        public decimal AvailableLuidLevel { get; set; }
        public decimal AvailableDetailLevel { get; set; }

        /// <summary>
        /// The Reserved figures follow the same total-plus-levels layout as Available.
        /// </summary>
        public decimal Reserved { get; set; }
        public decimal ReservedBatchLevel { get; set; }
        public decimal ReservedLuidLevel { get; set; }
        public decimal ReservedDetailLevel { get; set; }

        public decimal Assigned { get; set; }

        public string? BatchStatus { get; set; }
        /// <summary>
        /// A plain bool, so an unset value reads as false.
        /// </summary>
        public bool BinLocked { get; set; }
    }
}
