/*
 * Defines an expression that turns a tool database row into a tool DTO. It trims the code and the
 * two time-type identifiers, turns the numeric active flag into a boolean and copies every other
 * field unchanged. Because it is an expression tree rather than a delegate, it can be compiled or
 * handed to a LINQ query provider.
 */
using System;
using BeasBusiness.Models.Tool;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Tool
{
    internal static class ToolMapper
    {
        /// <summary>
        /// Active is true for any nonzero flag: 1 or -1 give true, and only 0 gives false.
        /// KTimeTypeId and WTimeTypeId are checked for null before Trim, so a null stays null while
        /// " AB " becomes "AB".
        /// </summary>
        public static readonly Expression<Func<ToolDB, ToolDto>> FromDbToDto = db => new ToolDto
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            ToolTypeId = db.ToolTypeId,
            ItemCode = db.ItemCode,
            DrawingNumber = db.DrawingNumber,
            CardCode = db.CardCode,
            Active = db.Active != 0,

            // Optional fields
            AcquisitionCost = db.AcquisitionCost,          // already decimal?
            CostPer = db.CostPer,                // already int?
            OperatingDuration = db.OperatingDuration,      // already decimal?
            OperatingTime = db.OperatingTime,          // already decimal?
            MaintenanceCost = db.MaintenanceCost,         // already decimal?
            MaintenanceCostPer = db.MaintenanceCostPer,     // already int?
            TimeCostTimePer = db.TimeCostTimePer,        // already int?
            TimeCostGk = db.TimeCostGk,              // already decimal?
            TimeCostVk = db.TimeCostVk,              // already decimal?

            KTimeTypeId = db.KTimeTypeId != null ? db.KTimeTypeId.Trim() : null,

            WTimeTypeId = db.WTimeTypeId != null ? db.WTimeTypeId.Trim() : null,
            Yield = db.Yield,                      // already decimal?
            ApsView = db.ApsView,                    // already int?
            CapacityPlanning = db.CapacityPlanning,
            DeterminedTime = db.DeterminedTime
        };
    }
}
