/*
 * Defines the transfer shapes for stock movement queries: a movement row, a response pairing a
 * result list with a total count, a grid query with item, batch, date, warehouse and free-form
 * page filters, and a smaller receipt-price row with its own query keyed by one item code. None of
 * these classes maps to a table; they only carry values.
 */
using BeasBusiness.Others.Shared;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace BeasBusiness.Models.StockMovement
{
    /// <summary>
    /// Every string property starts as an empty string and every number as zero, so an unset field
    /// reads as "" or 0 rather than null. DocDate is the only nullable value.
    /// </summary>
    public class StockMovementDto
    {
        public int DocLineNum { get; set; }
        public DateTime? DocDate { get; set; }
        public string BaseRef { get; set; } = "";
        public int TransNum { get; set; }
        public int TransType { get; set; }
        public int DocNum { get; set; }
        public string CardName { get; set; } = "";
        public string CardCode { get; set; } = "";
        /// <summary>
        /// Incoming and outgoing quantities sit in separate fields rather than one signed quantity.
        /// </summary>
        public decimal InQty { get; set; }
        public decimal OutQty { get; set; }
        public decimal Price { get; set; }
        public string Ref1 { get; set; } = "";
        public string Ref2 { get; set; } = "";
        public string Comments { get; set; } = "";
        public string JrnlMemo { get; set; } = "";
        public string ItemCode { get; set; } = "";
        public string Description { get; set; } = "";
        public string DistNumber { get; set; } = "";
        public string MnfSerial { get; set; } = "";
        public string LotNumber { get; set; } = "";
        public string Currency { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public decimal InvPLPrice { get; set; }
        public string InvPLCurrency { get; set; } = "";
        public string MainCurrency { get; set; } = "";
        public string Warehouse { get; set; } = "";
        public string BinLocation { get; set; } = "";
        public string InvntryUom { get; set; } = "";
        public string UserName { get; set; } = "";
        public string PersonId { get; set; } = "";
        public string PersonDisplayName { get; set; } = "";
        public string StationName { get; set; } = "";
        public string U_znr { get; set; } = "";
        public string U_din { get; set; } = "";
        public string U_match { get; set; } = "";
        public string U_wst_id { get; set; } = "";
        /// <summary>
        /// The Calc fields are separate from Price, InQty and OutQty, and nothing in this class
        /// derives them.
        /// </summary>
        public decimal CalcPrice { get; set; }
        public decimal CalcInQty { get; set; }
        public decimal CalcOutQty { get; set; }
    }

    public class StockMovementResponseDto
    {
        /// <summary>
        /// Results starts as an empty list. Nothing here ties TotalCount to Results.Count, so the
        /// count can describe more rows than the list holds.
        /// </summary>
        public List<StockMovementDto> Results { get; set; } = new List<StockMovementDto>();
        public int TotalCount { get; set; }
    }

    public class StockMovementQueryDto : GridQuery
    {
        /// <summary>
        /// Several item codes travel in one string, and its format is not defined here.
        /// </summary>
        public string? ItemCodes { get; set; }
        public string? BatchSerial { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public string? Warehouse { get; set; }
        /// <summary>
        /// Raw JSON left unparsed, and null when the caller sends no page filters.
        /// </summary>
        public JsonElement? PageFilters { get; set; }
    }

    /// <summary>
    /// A reduced movement row holding only date, quantity received, prices, warehouse and
    /// currencies.
    /// </summary>
    public class StockMovementReceiptPriceDto
    {
        public DateTime? DocDate { get; set; }
        public decimal InQty { get; set; }
        public decimal Price { get; set; }
        public decimal InvPLPrice { get; set; }
        public string Warehouse { get; set; } = "";
        public string Currency { get; set; } = "";
        public string InvPLCurrency { get; set; } = "";
        public string MainCurrency { get; set; } = "";
    }

    public class StockMovementReceiptPriceQueryDto
    {
        /// <summary>
        /// The only input of the receipt-price query, and it must be set.
        /// </summary>
        public required string ItemCode { get; set; }
    }
}
