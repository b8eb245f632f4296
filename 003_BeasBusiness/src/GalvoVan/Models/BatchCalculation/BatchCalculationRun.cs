/*
 * Maps the stored output of batch-calculation runs from BEAS_PK_BATCHKALK_HEADER and shapes it for
 * clients. The pair Id and HeaderId identifies a row, and the BatchCalculation navigation points
 * to a configuration row in BatchCalculationDB. Two option columns are nullable ints in the entity
 * but bools in the DTO.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BatchCalculation;

/// <summary>
/// Batch-calculation run output (BEAS_PK_BATCHKALK_HEADER), keyed by <see cref="Id"/> and
/// <see cref="HeaderId"/>. Read-only (<c>[NotAuditable]</c>); permissions are covered by the
/// <c>batch-calculations</c> resource.
/// </summary>
[Table("BEAS_PK_BATCHKALK_HEADER")]
[PrimaryKey(nameof(Id), nameof(HeaderId))]
[NotAuditable("Read-only batch-calculation run output; written by the BEAS calculation engine, not this service")]
[NoPermissionResource("Covered by 'batch-calculations'")]
internal class BatchCalculationHeaderDB
{
    /// <summary>
    /// Has no DatabaseGenerated attribute and is only half of the composite key. It uses the same
    /// ID_NR column name as BatchCalculationDB.Id.
    /// </summary>
    [Column("ID_NR")]
    public int Id { get; set; }

    [Column("HEADER_ID")]
    public int HeaderId { get; set; }

    /// <summary>
    /// Being virtual lets EF Core lazy-loading proxies fill it when they are enabled. Without them
    /// it stays null unless the query includes it.
    /// </summary>
    public virtual BatchCalculationDB? BatchCalculation { get; set; }

    /// <summary>
    /// Capped at 100 characters, while the configuration's ShortDescription allows 200.
    /// </summary>
    [Column("SHORTDESCRIPTION")]
    [StringLength(100)]
    public string? ShortDescription { get; set; }

    [Column("CALCDATE")]
    public DateTime? CalculationDate { get; set; }

    [Column("BKITEMVIEW")]
    public int? ItemView { get; set; }

    [Column("BKSTANDARDCOST")]
    public int? StandardCost { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}

/// <summary>
/// The client's shape for the batch-calculation run output (BEAS_PK_BATCHKALK_HEADER),
/// keyed by <see cref="HeaderId"/> plus <see cref="Id"/>.
/// </summary>
public class BatchCalculationHeaderDto
{
    public int Id { get; set; }
    public int HeaderId { get; set; }
    public string? ShortDescription { get; set; }
    public DateTime? CalculationDate { get; set; }
    /// <summary>
    /// A bool here against int? on the entity, so mapping has to turn null, zero and other values
    /// into true or false.
    /// </summary>
    public bool ItemView { get; set; }
    public bool StandardCost { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
