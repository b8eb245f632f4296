/*
 * Reads, creates, updates and deletes MRP scenario rows through the injected EF Core context,
 * mapping between the stored entity and MrpScenarioDto. Get builds the single read projection,
 * which trims text fields and turns "J" flags into booleans. GetByKeyAsync filters that
 * projection. CreateAsync and UpdateAsync copy DTO fields onto the entity with ApplyDto, save,
 * then re-read through GetByKeyAsync, so callers always get the projected form.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MrpScenarios
{
    /// <summary>
    /// EF Core service for MRP scenarios.
    /// </summary>
    public class MrpScenariosService : IMrpScenariosRepository
    {
        /// <summary>
        /// Shared by every method; each write method saves its own changes before returning.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public MrpScenariosService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Returned as IQueryable, so callers can add filters that are translated into the database
        /// query. Rows are untracked and cannot be saved back. A null TotalLines becomes 0. Fields
        /// that ApplyDto never writes, such as CalculationStatus, LastCalculation, StartDate and
        /// TotalLines, can only be read through this service.
        /// </summary>
        public IQueryable<MrpScenarioDto> Get()
        {
            return beasContext.MrpScenarios
                .AsNoTracking()
                .Select(db => new MrpScenarioDto
                {
                    Id = db.Id,
                    Description = db.Description != null ? db.Description.Trim() : null,
                    BranchId = db.BranchId,
                    BranchName = db.BranchName,
                    BitmapName = db.BitmapName,
                    ColorId = db.ColorId,
                    SortId = db.SortId,
                    CalculationStatus = db.CalculationStatus,
                    CalculateSwitch = db.CalculateSwitch == "J" ? true : false,
                    LastCalculation = db.LastCalculation,
                    ItemFrom = db.ItemFrom,
                    ItemTo = db.ItemTo,
                    Order = db.Order != null ? db.Order.Trim() : null,
                    StartDate = db.StartDate,
                    EndDate = db.EndDate,
                    RightsEdit = db.RightsEdit,
                    RightsView = db.RightsView,
                    RightsCalculate = db.RightsCalculate,
                    ResourceScheduling = db.ResourceScheduling == "J" ? true : false,
                    AutomaticCalculation = db.AutomaticCalculation != null ? db.AutomaticCalculation.Trim() : null,
                    QuantityMultiLevel = db.QuantityMultiLevel,
                    TimeMultiLevel = db.TimeMultiLevel,
                    TotalLines = db.TotalLines ?? 0,
                });
        }

        /// <summary>
        /// Returns null when no row has this Id.
        /// </summary>
        public async Task<MrpScenarioDto?> GetByKeyAsync(int id)
        {
            return await Get().FirstOrDefaultAsync(x => x.Id == id);
        }

        public async Task<MrpScenarioDto> CreateAsync(MrpScenarioDto dto)
        {
            // The next Id is the highest existing Id plus one, so Ids 1, 4 and 7 give 8, and gaps
            // are not reused. AnyAsync is checked first because MaxAsync over an empty table
            // throws; an empty table starts at 1.
            int nextId = await beasContext.MrpScenarios.AnyAsync()
                ? await beasContext.MrpScenarios.MaxAsync(x => x.Id) + 1
                : 1;

            var dbEntity = new MrpScenarioDB
            {
                Id = nextId,
            };
            ApplyDto(dbEntity, dto);
            beasContext.MrpScenarios.Add(dbEntity);
            await beasContext.SaveChangesAsync();
            // The row was just saved, so the lookup is expected to find it. The returned DTO has
            // trimmed text and normalised flags.
            return (await GetByKeyAsync(nextId))!;
        }

        public async Task<MrpScenarioDto> UpdateAsync(int id, MrpScenarioDto dto)
        {
            // Loaded tracked, unlike Get, so the edits made by ApplyDto are saved.
            var dbEntity = await beasContext.MrpScenarios.FirstOrDefaultAsync(x => x.Id == id);
            if (dbEntity is null)
                throw new KeyNotFoundException($"MRP scenario with number '{id}' not found.");

            // Overwrites every mapped field, including with nulls from the DTO. Id is left as it
            // is.
            ApplyDto(dbEntity, dto);
            await beasContext.SaveChangesAsync();
            return (await GetByKeyAsync(id))!;
        }

        public async Task DeleteAsync(int id)
        {
            var dbEntity = await beasContext.MrpScenarios.FirstOrDefaultAsync(x => x.Id == id);
            if (dbEntity is null)
                throw new KeyNotFoundException($"MRP scenario with number '{id}' not found.");

            beasContext.MrpScenarios.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        private static void ApplyDto(MrpScenarioDB dbEntity, MrpScenarioDto dto)
        {
            dbEntity.Description = dto.Description;
            dbEntity.BranchId = dto.BranchId;
            dbEntity.BranchName = dto.BranchName;
            dbEntity.BitmapName = dto.BitmapName;
            dbEntity.ColorId = dto.ColorId;
            dbEntity.SortId = dto.SortId;
            // Written as "J" or "N", while Get treats only "J" as true.
            dbEntity.CalculateSwitch = dto.CalculateSwitch ? "J" : "N";
            dbEntity.ItemFrom = dto.ItemFrom;
            dbEntity.ItemTo = dto.ItemTo;
            dbEntity.Order = dto.Order;
            dbEntity.RightsEdit = dto.RightsEdit;
            dbEntity.RightsView = dto.RightsView;
            dbEntity.RightsCalculate = dto.RightsCalculate;
            dbEntity.ResourceScheduling = dto.ResourceScheduling ? "J" : "N";
        }
    }
}
