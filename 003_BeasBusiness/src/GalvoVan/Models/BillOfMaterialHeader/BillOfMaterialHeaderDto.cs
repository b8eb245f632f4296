/*
 * Carries a bill-of-materials header across the public boundary with the same property names and
 * types as the internal BillOfMaterialHeaderDB entity. Only ItemCode has a validation attribute.
 * The entity's length limits, such as 60 for ItemCode or 50 for UDF1, are not declared here, so
 * values longer than those limits pass validation of this model.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BillOfMaterialHeader;

public class BillOfMaterialHeaderDto
{
 /// <summary>
 /// MinLength(1) makes an empty ItemCode fail data-annotation validation. The required modifier
 /// only forces object initializers to set the property and does not reject empty text.
 /// </summary>
 [MinLength(1)]
 public required string ItemCode { get; set; }

 public string? Typ { get; set; }

 public string? Description { get; set; }

 public string? ForItemCode { get; set; }

 public string? MatchCode { get; set; }

 public string? Remarks { get; set; }

 public int? ColorId { get; set; }

 public string? BitmapName { get; set; }

 public string? Znr { get; set; }

 public string? RoutingId { get; set; }

 public string? Version { get; set; }

 public string? RevisionLevel { get; set; }

 public string? Status { get; set; }

 public int? Release { get; set; }

 public int? CanModify { get; set; }

 public string? ReleasePersName { get; set; }

 public string? ReleaseStationId { get; set; }

 public DateTime? ReleaseDate { get; set; }

 public DateTime? DateFrom { get; set; }

 public DateTime? DateTo { get; set; }

 public int? Block { get; set; }

 public string? BlockReason { get; set; }

 public string? BlockName { get; set; }

 public DateTime? BlockDate { get; set; }

 public string? AccessGroup { get; set; }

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

 /// <summary>
 /// The creation and change stamps are plain settable properties here too, so whatever fills this
 /// object decides their values.
 /// </summary>
 public DateTime? CreatedTimestamp { get; set; }

 public string? CreatedUser { get; set; }

 public DateTime? ModifiedTimestamp { get; set; }

 public string? ModifiedUser { get; set; }
}
