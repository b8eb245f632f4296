/*
 * Maps table BEAS_FTPOS_SCHEMA_HEADER onto an EF Core entity keyed by CalcHeaderId. Each row ties
 * a document and position, through BELNR_ID and BELPOS_ID as in BeasJournalDB, to a calculation
 * number, a close-calculation value and a schema ID.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BeasJournal;

[Table("BEAS_FTPOS_SCHEMA_HEADER")]
[PrimaryKey(nameof(CalcHeaderId))]
[NotAuditable("Read-only lookup — never mutated by the Web Client; only joined to resolve the closing-calculation flag")]
[NoPermissionResource("Read-only lookup for the Beas Journal / Transaction Details screen")]
internal class PostCalcSchemaHeaderDB
{
    [Key]
    [Column("CALC_HEADER_ID")]
    public int CalcHeaderId { get; set; }

    [Column("BELNR_ID")]
    public int? DocEntryRef { get; set; }

    [Column("BELPOS_ID")]
    public int? PositionId { get; set; }

    [Column("CALCNR_ID")]
    public int? CalcNumberId { get; set; }

    /// <summary>
    /// CloseCalculation is an int here, whereas BeasJournalDto.ClosingCalculation is a nullable
    /// bool.
    /// </summary>
    [Column("CLOSECALCULATION")]
    public int? CloseCalculation { get; set; }

    [Column("SCHEMA_ID")]
    [StringLength(20)]
    public string? SchemaId { get; set; }
}
