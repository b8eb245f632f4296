/*
 * Defines the shapes for a stock movement listing. StockMovementQueryDto adds filters on top of
 * GridQuery's fields. StockMovementResponseDto returns the matching rows as a list of
 * StockMovementDto together with a separate TotalCount. Every string on a row defaults to an empty
 * string, so a field left unset is serialized as "" rather than null.
 */
using System.Text.Json;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Models.StockMovement
{
     public class StockMovementDto
     {
        // Item identifiers
        public string ItemCode { get; set; } = "";
        public string Description { get; set; } = "";

        // Document identification
        public string BaseRef { get; set; } = "";
        public int DocNum { get; set; }
        public int DocLineNum { get; set; }
        public DateTime? DocDate { get; set; }

        // Batch / serial
        public string DistNumber { get; set; } = "";
        public string MnfSerial { get; set; } = "";
        public string LotNumber { get; set; } = "";

        // Movement quantities
        public decimal InQty { get; set; }
        public decimal OutQty { get; set; }
        /// <summary>
        /// The Calc quantities and CalcPrice sit alongside the raw InQty, OutQty and Price, and
        /// this type derives none of them from the others.
        /// </summary>
        public decimal CalcInQty { get; set; }
        public decimal CalcOutQty { get; set; }

        // Price
        public decimal Price { get; set; }
        public decimal InvPLPrice { get; set; }
        public decimal CalcPrice { get; set; }
        public string Currency { get; set; } = "";
        public string ProjectCode { get; set; } = "";
        public string CardName { get; set; } = "";  // Customer/Vendor
        public string CardCode { get; set; } = "";
        public string Ref1 { get; set; } = "";
        public string Ref2 { get; set; } = "";
        public string Comments { get; set; } = "";
        public string JrnlMemo { get; set; } = "";

        // Warehouse / Bin
        public string Warehouse { get; set; } = "";
        public string BinLocation { get; set; } = "";

        public string InvPLCurrency { get; set; } = "";
        public string MainCurrency { get; set; } = "";
        public string InvntryUom { get; set; } = "";

        // Transaction
        public int TransNum { get; set; }
        public int TransType { get; set; }

        // Auditing / display
        public string UserName { get; set; } = "";
        public string PersonId { get; set; } = "";
        public string PersonDisplayName { get; set; } = "";
        public string StationName { get; set; } = "";
        public string U_znr { get; set; } = "";
        public string U_din { get; set; } = "";
        public string U_match { get; set; } = "";
        public string U_wst_id { get; set; } = "";
    }

     public class StockMovementResponseDto
     {
        /// <summary>
        /// TotalCount is set independently of Results, so it can differ from Results.Count. Results
        /// starts as an empty list rather than null.
        /// </summary>
        public int TotalCount { get; set; }
        public List<StockMovementDto> Results { get; set; } = new();
    }

     public class StockMovementQueryDto : GridQuery
     {
        /// <summary>
        /// ItemCodes is a single string even though its name is plural; how several codes would be
        /// packed into it is not defined here.
        /// </summary>
        public string? ItemCodes { get; set; }
        public string? BatchSerial { get; set; }

        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public string? Warehouse { get; set; }
        /// <summary>
        /// PageFilters stays an undecoded JsonElement, so its structure is not fixed by this type.
        /// </summary>
        public JsonElement? PageFilters { get; set; }
     }
}
