/*
 * Holds a work order position in the domain layer, using a subset of the stored entity's fields:
 * key, item, dates, quantities, status, warehouse, closing data, fifteen user-defined texts and
 * audit stamps. DocEntry and LineNumber are required, so every object initializer must set both.
 * Internal navigations reach the order header, the item and the unit of measure.
 */
using BeasBusiness.Models.Item;
using BeasBusiness.Models.UnitOfMeasure;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    internal class WorkOrderPositionDomain
    {
        /// <summary>
        /// Marked required, so creating the object without setting it fails to compile.
        /// </summary>
        public required int DocEntry { get; set; }
        internal WorkOrderDomain? Header { get; set; }

        public required int LineNumber { get; set; }

        public int? BaseEntry { get; set; }

        public int? BaseDocNum { get; set; }

        public int? BaseLine { get; set; }

        public string? BaseType { get; set; }
        public string? ItemCode { get; set; }
        internal ItemDomain? Item { get; set; }

        public string? ItemName { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DeliveryDate { get; set; }

        /// <summary>
        /// Quantities are nullable, so an unset quantity stays null, which is not the same as zero.
        /// </summary>
        public decimal? QuantityPlanned { get; set; }

        public decimal? QuantityMade { get; set; }

        public string? UnitOfMeasureCode { get; set; }
        /// <summary>
        /// Like Header and Item, this navigation is internal, so only code inside this assembly can
        /// read or attach the navigation objects.
        /// </summary>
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
        /// Closed is a plain bool and is false unless it is set.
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
