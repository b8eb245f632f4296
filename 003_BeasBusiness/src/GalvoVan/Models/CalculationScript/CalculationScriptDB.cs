using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Microsoft.EntityFrameworkCore;

using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.CalculationScript;

/// <summary>
/// Database model for a precalculation script. Maps to table <c>BEAS_PK_SCRIPT</c>.
/// </summary>
/// <remarks>
/// Scripts are maintained in the desktop app, so this is a read-only entity:
/// it is excluded from auditing and has no permission resource of its own.
/// </remarks>
[NotAuditable("Read-only lookup here; scripts are maintained in the desktop")]
[NoPermissionResource("Covered by 'calculation-schemas'")]
[Table("BEAS_PK_SCRIPT")]
[PrimaryKey("ScriptId")]
internal class CalculationScriptDB
{
    /// <summary>
    /// The class-level PrimaryKey attribute names ScriptId as a string literal. A rename must
    /// update both places.
    /// </summary>
    [Key]
    [Column("SCRIPTID")]
    public int ScriptId { get; set; }

    /// <summary>Script name.</summary>
    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>
    /// Nullable with no length limit. Both script bodies may be absent.
    /// </summary>
    [Column("SCRIPTING")]
    public string? Scripting { get; set; }

    /// <summary>
    /// Kept separate from Scripting. The DTO carries neither of them.
    /// </summary>
    [Column("POSTSCRIPTING")]
    public string? PostScripting { get; set; }
}
