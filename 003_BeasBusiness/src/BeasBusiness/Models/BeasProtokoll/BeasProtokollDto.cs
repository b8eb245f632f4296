/*
 * Holds BEAS_PROTOKOLL rows with the same property names and types as BeasProtokollDB. It has no
 * Deleted, DeletedFrom or DeletedDate properties, so those values are not exposed.
 */
namespace BeasBusiness.Models.BeasProtokoll;

/// <summary>
/// Data Transfer Object for BEAS_PROTOKOLL
/// </summary>
public class BeasProtokollDto
{
    public int Nr { get; set; }
    public int? Priority { get; set; }
    public string? Area { get; set; }
    public string? Information { get; set; }
    public DateTime? Date { get; set; }
    public string? RemoteStation { get; set; }
    public string? Station { get; set; }
    public string? PersonnelId { get; set; }
    public string? CurrentUser { get; set; }
    /// <summary>
    /// Keeps the entity's int? type instead of converting to bool.
    /// </summary>
    public int? Checked { get; set; }
    public string? SapErrorId { get; set; }
    public string? BeasErrorId { get; set; }
    public string? BaseDocType { get; set; }
    public int? BaseDocEntry { get; set; }
    public int? BaseLineNum { get; set; }
    public int? BaseLineNum2 { get; set; }
    public string? BaseInfo { get; set; }
    public string? Info { get; set; }
    public string? InfoFrom { get; set; }
    public DateTime? InfoDate { get; set; }
}
