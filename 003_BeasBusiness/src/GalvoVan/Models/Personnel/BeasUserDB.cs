/*
 * Maps the login table with a 40-character login id as the key and one optional text field.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Persistence row for BEAS_BENUTZER (logins list). Read-only reference.
/// </summary>
[NoPermissionResource("Read-only user lookup")]
[Table("BEAS_BENUTZER")] // cSpell:disable-line
[NotAuditable("Read-only user lookup")]
internal class BeasUserDB
{
    [Key]
    [Column("BENUTZER_ID")]
    [StringLength(40)]
    public string BenutzerId { get; set; } = null!;

    /// <summary>
    /// Up to 255 characters and nullable, so a login may carry no extra text.
    /// </summary>
    [Column("ZUSATZTEXT")]
    [StringLength(255)]
    public string? Zusatztext { get; set; }
}
