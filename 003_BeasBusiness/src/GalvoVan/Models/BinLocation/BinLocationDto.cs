/*
 * Carries one bin location outward, requiring warehouse and bin code, with AbsEntry optional.
 */
namespace BeasBusiness.Models.BinLocation;

public class BinLocationDto
{
 public required string WhsCode { get; set; }
 public required string BinCode { get; set; }
 public string? Description { get; set; }
 public string? Active { get; set; }
 public int? AbsEntry { get; set; }
}
