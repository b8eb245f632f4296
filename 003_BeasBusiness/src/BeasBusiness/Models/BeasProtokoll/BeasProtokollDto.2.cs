/*
 * Public copy of a log entry, with the same property names and types as BeasProtokollDB for every
 * column except the three deletion columns, which this type does not expose. Nr is the only
 * non-nullable member, so a default instance has Nr 0 and every other member null.
 */
using System;

namespace BeasBusiness.Models.BeasProtokoll;

public class BeasProtokollDto {

    public int Nr { get; set; }
    public int? Priority { get; set; }
    public string? Area { get; set; }
    public string? Information { get; set; }
    public DateTime? Date { get; set; }
    public string? RemoteStation { get; set; }
    public string? Station { get; set; }
    public string? PersonnelId { get; set; }
    public string? CurrentUser { get; set; }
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
