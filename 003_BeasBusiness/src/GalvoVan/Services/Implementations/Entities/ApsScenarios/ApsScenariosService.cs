/*
 * Reads APS scenarios as DTOs without change tracking, projecting each stored row into an
 * ApsScenarioDto inside the query itself. Stored flags become booleans, and the stored Id is
 * trimmed. GetByKeyAsync reuses that same projection and filters it by Id, so lookups match the
 * trimmed key.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.ApsScenario;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ApsScenarios;

public class ApsScenariosService(BeasDbContext beasContext) : IApsScenariosRepository
{
    /// <summary>
    /// The projection stays an IQueryable, so callers can add filters or paging before it runs.
    /// IsDefault is true only when the stored value is exactly 1. Each Hide flag is true only for
    /// exactly "J", so "N", any other text or null gives false.
    /// </summary>
    public IQueryable<ApsScenarioDto> Get()
        => beasContext.ApsScenarios
            .AsNoTracking()
            .Select(db => new ApsScenarioDto
            {
                Id = db.Id.Trim(),
                Description = db.Description,
                IsDefault = db.IsDefault == 1,
                ResourceGroup = db.ResourceGroup,
                Planner = db.Planner,
                Project = db.Project,
                HidePrinted = db.HidePrinted == "J",
                HideStarted = db.HideStarted == "J",
                HideLocked = db.HideLocked == "J",
                PlannedFilter = db.PlannedFilter,
                StartWindowDays = db.StartWindowDays,
                DeliveryWindowDays = db.DeliveryWindowDays,
                FilterItemGroups = db.FilterItemGroups,
                FilterMaterialGroups = db.FilterMaterialGroups,
                FilterItemPlanners = db.FilterItemPlanners,
                FilterItemProperties = db.FilterItemProperties,
                FilterString = db.FilterString,
                FilterPriorities = db.FilterPriorities,
                FilterWorkOrderTypes = db.FilterWorkOrderTypes,
                FilterBranches = db.FilterBranches,
                CalculationMode = db.CalculationMode,
                CalculationStatus = db.CalculationStatus,
                CalculationStart = db.CalculationStart,
                CalculationEnd = db.CalculationEnd,
                LastStatusUpdate = db.LastStatusUpdate,
                CalculationDuration = db.CalculationDuration,
                CalculatedOrders = db.CalculatedOrders,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            });

    /// <summary>
    /// The filter compares against the trimmed stored Id, but the argument itself is not trimmed:
    /// "A1" matches a stored "A1  ", while " A1" matches nothing. Returns null when no row matches.
    /// </summary>
    public async Task<ApsScenarioDto> GetByKeyAsync(string id)
    {
        return await Get().FirstOrDefaultAsync(x => x.Id == id);
    }
}
