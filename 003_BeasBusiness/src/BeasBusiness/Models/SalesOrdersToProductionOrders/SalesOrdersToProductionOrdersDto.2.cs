/*
 * Defines the flat row, the paged response and the query filters for a
 * sales-orders-to-production-orders grid. Each row joins order, line, customer, warehouse and
 * stock figures into one object keyed by DocEntry and LineNum. The response wraps the rows with a
 * TotalCount set on its own, and the query adds optional item, customer, warehouse and date
 * filters on top of GridQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using BeasBusiness.Others.Shared;

namespace BeasBusiness.Models.SalesOrdersToProductionOrders;

public class SalesOrdersToProductionOrdersDto
{
    public int DocEntry { get; set; }

    public int LineNum { get; set; }

    public int DocNum { get; set; }

    public DateTime? CreateDate { get; set; }

    /// <summary>
    /// Every string property starts as "", so a property left unset serializes as an empty string
    /// rather than null.
    /// </summary>
    public string ObjType { get; set; } = "";

    public string CardCode { get; set; } = "";

    public string CardName { get; set; } = "";

    public string ItemCode { get; set; } = "";

    public string Description { get; set; } = "";

    public string Warehouse { get; set; } = "";

    public string WarehouseName { get; set; } = "";

    /// <summary>
    /// Quantity and stock fields are non-nullable decimals, so an unset value reads as 0 and cannot
    /// be told apart from a real zero.
    /// </summary>
    public decimal OpenQty { get; set; }

    public decimal RemainingQty { get; set; }

    public decimal Gesamtmenge { get; set; }

    public string Source { get; set; } = "";

    public decimal QuantityFromWarehouse { get; set; }

    public DateTime? ShipDate { get; set; }

    public DateTime? RequestedDeliveryDate { get; set; }

    /// <summary>
    /// DeliveryConfirmed, ProductionRelease and Released default to false unless set.
    /// </summary>
    public bool DeliveryConfirmed { get; set; }

    public bool ProductionRelease { get; set; }

    public bool Released { get; set; }

    public decimal OnHand { get; set; }

    public decimal OnOrder { get; set; }

    public decimal IsCommitted { get; set; }

    public int Position { get; set; }

    public string UoM { get; set; } = "";

    public string Version { get; set; } = "";

    public string Project { get; set; } = "";

    public string ShortVariant { get; set; } = "";

    public string NumAtCard { get; set; } = "";

    public string DrawingNumber { get; set; } = "";

    public string DIN { get; set; } = "";

    public string MatchCode { get; set; } = "";

    public string RawMaterialCode { get; set; } = "";

    public string ResponsiblePerson { get; set; } = "";

    public string ItemGroupName { get; set; } = "";

    public string OrderType { get; set; } = "";

    public string BranchName { get; set; } = "";

    public decimal OrderOnHand { get; set; }
}

public class SalesOrdersToProductionOrdersResponseDto
{
    /// <summary>
    /// TotalCount is not derived from Items, so it can differ from Items.Count when only part of
    /// the rows is returned.
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    /// Items starts as an empty list, so a response with no rows still has a list to enumerate.
    /// </summary>
    public List<SalesOrdersToProductionOrdersDto> Items { get; set; } = new();
}

/// <summary>
/// Each added filter is nullable; ItemCodes is one string despite its plural name, and its format
/// is not set here.
/// </summary>
public class SalesOrdersToProductionOrdersGridQuery : GridQuery
{
    public string? ItemCodes { get; set; }

    public string? CardCode { get; set; }

    public string? Warehouse { get; set; }

    public DateTime? DateFrom { get; set; }

    public DateTime? DateTo { get; set; }
}
