/*
 * Public shape of a calendar row: the date and working-day figure, without TagmusterId.
 */
using System;

namespace BeasBusiness.Models.BeasKalender;

public class BeasKalenderDto {
    public DateTime DateId { get; set; }
    public decimal? WorkPercentage { get; set; }
}
