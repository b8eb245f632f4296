/*
 * Maps one position of a layer plan. The composite key of plan code and day pattern lets each day
 * pattern appear at most once per plan. All position values are nullable, and nothing here links
 * back to the header entity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource.LayerPlan
{
    [Table("BEAS_RESOURCE_LAYERPLANPOS")]
    [PrimaryKey(nameof(LayerPlan), nameof(DayPatternId))]
    [Auditable("ResourceLayerPlanPos", Category = "MasterData")]
    [NoPermissionResource("Covered by 'resources'")]
    internal class ResourceLayerPlanPosDB
    {
        #region CompositeKey

        [Column("LAYERPLAN")]
        [StringLength(20)]
        public required string LayerPlan { get; set; }

        [Column("TAGMUSTER_ID")]
        [StringLength(20)]
        public required string DayPatternId { get; set; }

        #endregion CompositeKey

        #region PositionData

        [Column("DAYSTART")]
        public int? DayStart { get; set; }

        [Column("DAYEND")]
        public int? DayEnd { get; set; }

        /// <summary>
        /// Both percentage columns are decimal(19,6), so they keep six fractional digits instead of
        /// rounding to whole percent.
        /// </summary>
        [Column("SOLLKAPSTDTAGPC")]
        [Precision(19, 6)]
        public decimal? CapacityHoursPerDayPercent { get; set; }

        [Column("ANZMASCHPERSPC")]
        [Precision(19, 6)]
        public decimal? MachinePersonCountPercent { get; set; }

        #endregion PositionData
    }
}
