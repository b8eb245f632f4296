/*
 * Holds one work-order position inside the business layer. It carries the position's key (document
 * entry plus line number), its base-document reference, item, dates, quantities, warehouse,
 * closing data, fifteen free UDF text fields and create/modify stamps. Next to the plain ItemCode
 * and UnitOfMeasureCode strings, it keeps internal references to the parent WorkOrderDomain
 * header, the ItemDomain and the UnitOfMeasureDomain. Code in the same assembly can use these to
 * move from a position to its related models. The class and those three references are internal,
 * so none of them are part of the assembly's public surface.
 */
using BeasBusiness.Models.Item;
using BeasBusiness.Models.UnitOfMeasure;
using System;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    class WorkOrderPositionDomain
    { 
        /// <summary>
        /// The required modifier forces every object initializer to set this property and
        /// LineNumber. Unlike the DTO, no Range check applies here, so 0 or negative values are
        /// accepted.
        /// </summary>
        public required int DocEntry { get; set; }
        internal WorkOrderDomain Header { get; set; }
        public required int LineNumber { get; set; }
        public int? BaseEntry { get; set; }
        public int? BaseDocNum { get; set; }
        public int? BaseLine { get; set; }
        public string? BaseType { get; set; }
        public string? ItemCode { get; set; }
        internal ItemDomain Item { get; set; }
        public string? ItemName { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public decimal? QuantityPlanned { get; set; }
        public decimal? QuantityMade { get; set; }
        public string? UnitOfMeasureCode { get; set; }
        internal UnitOfMeasureDomain? UnitOfMeasure { get; set; }
        public string? StatusId { get; set; }
        public string? WarehouseCode { get; set; }
        public string? Barcode { get; set; }
        public decimal? QuantityOrdered { get; set; }
        public decimal? QuantityConsumption { get; set; }
        public string? Project { get; set; }
        public string? AdditionalText { get; set; }
        public string? BatchId { get; set; }
        public int? SortOrder { get; set; }
        /// <summary>
        /// Closed is a non-nullable bool, while ClosedDate and ClosedUser are nullable, so a
        /// position can be marked closed or open without a closing date or user being set.
        /// </summary>
        public bool Closed { get; set; }
        public DateTime? ClosedDate { get; set; }
        public string? ClosedUser { get; set; }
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
}
