/*
 * Maps BEAS_DOKUMENT rows, identified by a type and an identifier, for Entity Framework Core.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Operation.OperationDocument;

/// <summary>
/// The key pair lets the same identifier occur once under each type.
/// </summary>
[NoPermissionResource("Covered by 'operation-catalogs'")]
[Table("BEAS_DOKUMENT")]
[PrimaryKey(nameof(Type), nameof(Identifier))]
[Auditable("OperationDocument", Category = "BomsRoutings")]
internal class OperationDocumentDB
{
    /// <summary>
    /// Order = 0 puts TYP first in the key.
    /// </summary>
    [Key]
    [Column("TYP", Order = 0)]
    [StringLength(20)]
    public required string Type { get; set; }

    [Key]
    [Column("KENNUNG", Order = 1)]
    [StringLength(50)]
    public required string Identifier { get; set; }
}
