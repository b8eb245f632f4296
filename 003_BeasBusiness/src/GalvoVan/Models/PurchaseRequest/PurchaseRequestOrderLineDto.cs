namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// One line of the purchase order line search: a purchase order line identified by
    /// document key, SAP DocNum, date and line number.
    /// </summary>
    public class PurchaseRequestOrderLineDto
    {
        /// <summary>Vendor code (<c>OPOR.CardCode</c>).</summary>
        public string? CardCode { get; set; }

        /// <summary>Vendor name (<c>OPOR.CardName</c>).</summary>
        public string? CardName { get; set; }

        /// <summary>Order document date (<c>OPOR.DocDate</c>).</summary>
        public DateTime? DocDate { get; set; }

        /// <summary>Order document key (<c>OPOR.DocEntry</c>).</summary>
        public int DocEntry { get; set; }

        /// <summary>SAP document number (<c>OPOR.DocNum</c>).</summary>
        public int DocNum { get; set; }

        /// <summary>Order line number (<c>POR1.LineNum</c>).</summary>
        public int LineNum { get; set; }

        /// <summary>Order line quantity (<c>POR1.Quantity</c>) in the purchase UoM.</summary>
        public decimal? Quantity { get; set; }

        /// <summary>Purchase unit of measure (<c>POR1.UomCode</c>).</summary>
        public string? UnitMeasure { get; set; }

        /// <summary>Unit price (<c>POR1.Price</c>) in the document currency.</summary>
        public decimal? Price { get; set; }

        /// <summary>Document currency (<c>OPOR.DocCur</c>).</summary>
        public string? Currency { get; set; }

        /// <summary>Inventory quantity (<c>POR1.InvQty</c>) in the warehouse UoM.</summary>
        public decimal? InventoryQuantity { get; set; }

        /// <summary>Warehouse code (<c>POR1.WhsCode</c>).</summary>
        public string? WarehouseCode { get; set; }

        /// <summary>Free text (<c>POR1.FreeTxt</c>).</summary>
        public string? FreeText { get; set; }
    }
}
