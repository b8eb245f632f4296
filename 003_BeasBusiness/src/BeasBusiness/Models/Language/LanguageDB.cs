using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Language;

/// <summary>
/// The Beas language table (read only). Written from its callers: LanguageMapper reads SprId and
/// Description, LanguagesService filters on Gui == "J" (installed languages).
/// </summary>
[Table("BEAS_SPR")]
[NotAuditable("Read-only language list")]
[NoPermissionResource("Language lookup; read-only system data")]
internal class LanguageDB
{
    [Key]
    [Column("SPR_ID")]
    [StringLength(4)]
    public string SprId { get; set; } = "";

    [Column("BEZEICHNUNG")]
    [StringLength(50)]
    public string? Description { get; set; }

    [Column("GUI")]
    [StringLength(1)]
    public string? Gui { get; set; }
}
