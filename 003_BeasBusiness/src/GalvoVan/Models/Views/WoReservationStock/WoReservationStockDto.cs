/*
 * Plain data holder for one stock row. The row is identified by item, warehouse, bin, Rfid and
 * SysNumber, and carries optional batch and item details, three dates, and quantity figures at
 * several levels.
 */
namespace BeasBusiness.Models.Views.WoReservationStock
{
    public class WoReservationStockDto
    {
        /// <summary>
        /// These five required members must be set in every object initializer, or construction
        /// does not compile.
        /// </summary>
        public required string ItemCode { get; set; }
        public required string WarehouseCode { get; set; }
        public required string BinCode { get; set; }
        public required string Rfid { get; set; }
        public required int SysNumber { get; set; }
        public string? BatchNumber { get; set; }
        public string? DistNumber { get; set; }
        public string? Version { get; set; }
        public string? WarehouseName { get; set; }
        public string? ItemDescription { get; set; }
        public string? DrawingNumber { get; set; }
        public string? UnitOfMeasure { get; set; }
        public string? Info1 { get; set; }
        public string? Info2 { get; set; }
        public string? Info3 { get; set; }
        public string? Location { get; set; }
        public DateTime? ProductionDate { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public DateTime? ShelfLifeDate { get; set; }
        /// <summary>
        /// The quantities are non-nullable decimals, so any quantity left unset reads as zero, not
        /// null.
        /// </summary>
        public decimal Available { get; set; }
        public decimal AvailableBatchLevel { get; set; }
        public decimal AvailableLuidLevel { get; set; }
        public decimal AvailableDetailLevel { get; set; }
        public decimal Reserved { get; set; }
        public decimal ReservedBatchLevel { get; set; }
        public decimal ReservedLuidLevel { get; set; }
        public decimal ReservedDetailLevel { get; set; }
        public decimal Assigned { get; set; }
        public string? BatchStatus { get; set; }
        /// <summary>
        /// BinLocked reads false when left unset.
        /// </summary>
        public bool BinLocked { get; set; }
    }
}
