using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GalvoVan.Models.Audit;
using GalvoVan.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Models.TimeOperator;

[PermissionResource("time-operators", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
[Auditable("TimeOperator", Category = "MasterData")]
[Table("BEAS_TIMEOPERATOR")]
[PrimaryKey(nameof(Code))]
internal class TimeOperatorDB
{
    /// <summary>
    /// The code is stored in column TYP.
    /// </summary>
    [Key, Column("TYP"), StringLength(20)] public required string Code {get; set;}
    [Column ("TYPNAME"), StringLength(100)] public string? Name {get; set;}
}
