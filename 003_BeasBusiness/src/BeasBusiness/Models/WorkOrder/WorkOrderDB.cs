/*
 * Maps the BEAS_FTHAUPT header table to an EF Core entity keyed by DocEntry, with column names set
 * by Column attributes and lengths by StringLength. StatusId also serves as the foreign key to
 * WorkOrderStatusDB through StatusInfo. Positions collects the WorkOrderPositionDB rows whose
 * Header points back here. The class-level attributes register the table as the 'work-orders'
 * permission resource, which WorkOrderTimeStampDB also defers to, and mark it auditable.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder;

[Table("BEAS_FTHAUPT")]
[PrimaryKey(nameof(DocEntry))]
[PermissionResource("work-orders", Module = "Work Orders", Category = "Production")]
[Auditable("WorkOrder", Category = "Production")]
internal class WorkOrderDB
{
    /// <summary>
    /// Key and PrimaryKey name the same property. Because it is required, every new instance must
    /// set DocEntry in its initializer rather than keep an implicit 0.
    /// </summary>
    [Key]
    [Column("BELNR_ID")]
    public required int DocEntry { get; set; }
    /// <summary>
    /// Closed and Locked are bool here, while WoStatusGridRowDto carries the same states as int
    /// IsClosed and IsBlocked.
    /// </summary>
    [Column("ABGKZ")]
    public bool Closed { get; set; }
    [Column("SPERRUNG")]
    public bool Locked { get; set; }
    [Column("ERFTSTAMP")]
    public DateTime? CreateDate { get; set; }
    [Column("LFGDAT")]
    public DateTime? DeliveryDate { get; set; }
    [Column("ABGKZ_DATE")]
    public DateTime? ClosedDate { get; set; }
    [Column("ANFZEIT")]
    public DateTime? StartDate { get; set; }
    [Column("ENDZEIT")]
    public DateTime? EndDate { get; set; }
    [Column("BELDAT")]
    public DateTime? OrderDate { get; set; }
    /// <summary>
    /// The sales order reference is a string of up to 50 characters, whereas WoStatusGridRowDto
    /// holds SoNumber as an int.
    /// </summary>
    [Column("AUFTRAG")]
    [StringLength(50)]
    public string? SalesOrder { get; set; }
    [Column("KND_ID")]
    [StringLength(20)]
    public string? CustomerId { get; set; }
    [Column("KNDNAME")]
    [StringLength(100)]
    public string? CustomerName { get; set; }
    [Column("KNDSTRASSE")]
    [StringLength(100)]
    public string? CustomerStreet { get; set; }
    [Column("KNDPLZ")]
    [StringLength(20)]
    public string? CustomerZip { get; set; }
    [Column("KNDORT")]
    [StringLength(100)]
    public string? CustomerCity { get; set; }
    [Column("KNDLAND")]
    [StringLength(50)]
    public string? CustomerCountry { get; set; }
    [Column("KNDTELEFON1")]
    [StringLength(50)]
    public string? CustomerPhone { get; set; }
    [Column("KND_SHIPTOCODE")]
    [StringLength(50)]
    public string? CustomerShipToCode { get; set; }
    /// <summary>
    /// The column is ItemCode but the property is Item, so queries written against the entity use
    /// Item.
    /// </summary>
    [Column("ItemCode")]
    [StringLength(50)]
    public string? Item { get; set; }
    [Column("ZUSATZTEXT")]
    [StringLength(4000)]
    public string? AdditionalText { get; set; }
    [Column("Project")]
    [StringLength(20)]
    public string? Project { get; set; }
    /// <summary>
    /// Used as the foreign key for StatusInfo below; a null value leaves StatusInfo without a
    /// related row.
    /// </summary>
    [Column("STATUS_ID")]
    [StringLength(20)]
    public string? StatusId { get; set; }
    /// <summary>
    /// Holds at most one character.
    /// </summary>
    [Column("DRUCKKZ")]
    [StringLength(1)]
    public string? PrintFlag { get; set; }
    [Column("SAMMELAUFTRAG")]
    public int? CollectiveOrder { get; set; }
    /// <summary>
    /// TimeCalculate and the int flags PlanningOrder, Overhead, ApsStatus and Unvisible are
    /// declared bool in WorkOrderDto. Any copy between the two must decide how null and values
    /// other than 0 and 1 map.
    /// </summary>
    [Column("TIMECALCULATE")]
    public int? TimeCalculate { get; set; }
    [Column("TYP")]
    [StringLength(30)]
    public string? Type { get; set; }
    [Column("BITMAPCLOSE")]
    [StringLength(50)]
    public string? PicturBitmap { get; set; }
    [Column("WORKTIME")]
    public decimal? Worktime { get; set; }
    [Column("ISTZEIT")]
    public DateTime? IstZeit { get; set; }
    [Column("RECEIPT_COUNT")]
    public int? ReceiptCount { get; set; }
    [Column("PRIOR_ID")]
    [StringLength(20)]
    public string? PriorityId { get; set; }
    [Column("PLANNINGORDER")]
    public int? PlanningOrder { get; set; }
    [Column("GEMEINKOSTEN")]
    public int? Overhead { get; set; }
    [Column("APSSTATUS")]
    public int? ApsStatus { get; set; }
    [Column("UNVISIBLE")]
    public int? Unvisible { get; set; }
    [Column("PLANNEDCOSTS")]
    public decimal? PlannedCosts { get; set; }
    [Column("PLANNEDHOURS")]
    public int? PlannedHours { get; set; }
    /// <summary>
    /// Has no StringLength, so the EF model puts no maximum length on this column.
    /// </summary>
    [Column("DOCUMENTS")]
    public string? Documents { get; set; }
    [Column("PRJUID")]
    public int? Prjuid { get; set; }
    [Column("COLORNR")]
    public int? ColorNr { get; set; }
    /// <summary>
    /// BPLId and BPLName keep the column names here; WorkOrderTimeStampDB maps the same column
    /// names to BranchId and BranchName.
    /// </summary>
    [Column("BPLId")]
    public int? BPLId { get; set; }
    [Column("BPLName")]
    [StringLength(100)]
    public string? BPLName { get; set; }
    [Column("PROJECTUSER1")]
    [StringLength(25)]
    public string? ProjectUser1 { get; set; }
    [Column("PROJECTUSER2")]
    [StringLength(25)]
    public string? ProjectUser2 { get; set; }
    [Column("PROJECTSTATE")]
    [StringLength(20)]
    public string? ProjectState { get; set; }
    [Column("PRJINFO1")]
    [StringLength(100)]
    public string? ProjInfo1 { get; set; }
    [Column("PRJINFO2")]
    [StringLength(100)]
    public string? ProjInfo2 { get; set; }
    [Column("PRJUDF1")]
    [StringLength(100)]
    public string? ProjUDF1 { get; set; }
    [Column("PRJUDF2")]
    [StringLength(100)]
    public string? ProjUDF2 { get; set; }
    [Column("PRJUDF3")]
    [StringLength(100)]
    public string? ProjUDF3 { get; set; }
    [Column("PRJUDF4")]
    [StringLength(100)]
    public string? ProjUDF4 { get; set; }
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }
    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; }
    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; }
    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; }
    [Column("UDF5")]
    [StringLength(100)]
    public string? UDF5 { get; set; }
    [Column("UDF6")]
    [StringLength(100)]
    public string? UDF6 { get; set; }
    [Column("UDF7")]
    [StringLength(100)]
    public string? UDF7 { get; set; }
    [Column("UDF8")]
    [StringLength(100)]
    public string? UDF8 { get; set; }
    [Column("UDF9")]
    [StringLength(100)]
    public string? UDF9 { get; set; }
    [Column("UDF10")]
    [StringLength(100)]
    public string? UDF10 { get; set; }
    [Column("UDF11")]
    [StringLength(100)]
    public string? UDF11 { get; set; }
    [Column("UDF12")]
    [StringLength(100)]
    public string? UDF12 { get; set; }
    [Column("UDF13")]
    [StringLength(100)]
    public string? UDF13 { get; set; }
    [Column("UDF14")]
    [StringLength(100)]
    public string? UDF14 { get; set; }
    [Column("UDF15")]
    [StringLength(100)]
    public string? UDF15 { get; set; }

    /// <summary>
    /// Reached through StatusId. Being virtual lets EF Core lazy-loading proxies override it where
    /// that feature is turned on; otherwise it stays null unless loaded, for example with Include.
    /// </summary>
    [ForeignKey("StatusId")]
    public virtual WorkOrderStatusDB? StatusInfo { get; set; }

    /// <summary>
    /// Starts as an empty HashSet, so a new header can take positions without a null check.
    /// InverseProperty pairs it with WorkOrderPositionDB.Header so EF Core treats both as one
    /// relationship.
    /// </summary>
    [InverseProperty(nameof(WorkOrderPositionDB.Header))]
    public virtual ICollection<WorkOrderPositionDB> Positions { get; set; } = new HashSet<WorkOrderPositionDB>();
}
