/*
 * Entity for the BEAS_KALENDER table: one row per DATUM_ID value, with a nullable working-day
 * figure and a TagmusterId for each date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BeasKalender;

[PermissionResource("calendars", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
[NotAuditable("Reference data — read-only working calendar.")]
[Table("BEAS_KALENDER")]
[PrimaryKey(nameof(DateId))]
internal class BeasKalenderDB {

    /// <summary>
    /// The key is a DateTime, so it keeps its time part: midnight and noon of the same day would be
    /// two separate keys.
    /// </summary>
    [Key]
    [Column("DATUM_ID")]
    public DateTime DateId { get; set; }

    [Column("ARBEITSTAG")]
    public decimal? WorkPercentage { get; set; }

    [Column("TAGMUSTER_ID")]
    [StringLength(20)]
    public string? TagmusterId { get; set; }
}
