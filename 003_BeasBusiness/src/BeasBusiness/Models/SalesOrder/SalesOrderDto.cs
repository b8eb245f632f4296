/*
 * Carries a sales order header's numbers, customer, dates and status; unlike the entity, CardCode
 * may be null.
 */
using System;

namespace BeasBusiness.Models.SalesOrder;

public class SalesOrderDto
{
	public int DocEntry { get; set; }
	public int DocNum { get; set; }
	public string? CardCode { get; set; }
	public string? CardName { get; set; }
	public DateTime? DocDate { get; set; }
	public DateTime? DocDueDate { get; set; }
	public string? DocStatus { get; set; }
}
