/*
 * Request to reserve a quantity of one item in one warehouse for the work order line named by
 * WorkOrderId, WorkOrderPositionId and BomLineId. Batch, bin, RFID and version are optional
 * narrowing fields. The string limits match the ReservationDB columns: ItemCode 50, WhsCode 20,
 * DistNumber 40, BINCODE 228, RFID 40 and Version 20.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Reservation.WoReservation;

public class WoReservationRequestDto
{
    [Range(1, int.MaxValue)]
    public required int WorkOrderId { get; set; }

    [Range(0, int.MaxValue)]
    public required int WorkOrderPositionId { get; set; }

    [Range(0, int.MaxValue)]
    public required int BomLineId { get; set; }

    [Required, StringLength(50)]
    public required string ItemCode { get; set; }

    [Required, StringLength(20)]
    public required string WarehouseCode { get; set; }

    /// <summary>
    /// The range runs from 0.000001 to decimal.MaxValue, so 0, negative values and 0.0000005 fail
    /// validation, while 0.000001 passes.
    /// </summary>
    [Range(typeof(decimal), "0.000001", "79228162514264337593543950335")]
    public required decimal Quantity { get; set; }

    [StringLength(40)]
    public string? DistNumber { get; set; }

    public int? SysNumber { get; set; }

    [StringLength(228)]
    public string? BinCode { get; set; }

    [StringLength(40)]
    public string? Rfid { get; set; }

    [StringLength(20)]
    public string? Version { get; set; }

    public int? DocEntry { get; set; }
}
