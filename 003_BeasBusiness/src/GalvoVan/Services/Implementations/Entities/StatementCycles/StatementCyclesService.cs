/*
 * Manages statement cycles keyed by Code (create, read, update, delete) and a per-machine pointer
 * to the active cycle. Reads use untracked queries, while Update, Delete and SetActiveCode load
 * tracked entities so that SaveChangesAsync writes their changes. After a write, the saved entity
 * is mapped to a DTO in memory with the same mapper expression that Get projects in SQL. The
 * active code is stored in StationSetups under variable abr_id, keyed by the server's machine
 * name, so each server machine keeps its own active cycle.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.StatementCycle;
using BeasBusiness.Models.StationSetup;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.StatementCycle;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.StatementCycles
{
    /// <summary>
    /// Service class for StatementCycles-related operations
    /// </summary>
    public class StatementCyclesService : IStatementCyclesRepository
    {
        public IQueryable<global::BeasBusiness.Models.StatementCycle.StatementCycleDto> Get() => beasContext.StatementCycles.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.StatementCycle.StatementCycleMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;
        /// <summary>
        /// Read once per process and shared by all instances; it is the StationId of the abr_id row
        /// used by the two active-code methods.
        /// </summary>
        private static readonly string ServerStationId = Environment.MachineName;

        public StatementCyclesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <inheritdoc/>
        public async Task<StatementCycleDto?> GetByKeyAsync(string code)
        {
            // Matches the code exactly as passed, without trimming; a missing row yields null
            // rather than an exception.
            var entity = await beasContext.StatementCycles.AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);
            if (entity == null) return null;
            // CompileCached turns the FromDbToDto expression into a delegate, so an entity that is
            // already loaded can be mapped without another query.
            return ExpressionCompileCache.CompileCached<Func<StatementCycleDB, StatementCycleDto>>(StatementCycleMapper.FromDbToDto).Invoke(entity);
        }

        /// <inheritdoc/>
        public async Task<StatementCycleDto> CreateAsync(StatementCycleDto dto, string currentUser)
        {
            // The trimmed code serves as both the duplicate-check key and the stored key, so " A1
            // " is saved as "A1" and conflicts with an existing "A1".
            var code = dto.Code.Trim();
            if (await beasContext.StatementCycles.AnyAsync(x => x.Code == code))
                throw new AlreadyExistsException("STATEMENT_CYCLE", code);

            // A single timestamp fills both the created and modified fields, so a new row starts
            // with equal times and the same user in both.
            var now = DateTime.Now;
            var dbEntity = new StatementCycleDB
            {
                Code = code,
                Description = dto.Description,
                Current = dto.Current,
                StatementMonth = dto.StatementMonth,
                CalculatedInterest = dto.CalculatedInterest,
                SpaceCost = dto.SpaceCost,
                EnergyCost = dto.EnergyCost,
                WaterCost = dto.WaterCost,
                FiscalYearStart = dto.FiscalYearStart,
                CostCenterGroupId = dto.CostCenterGroupId,
                AutoDistributionKey = dto.AutoDistributionKey,
                BranchId = dto.BranchId,
                AbsorptionCostDistribution = dto.AbsorptionCostDistribution,
                AccountCodeCC = dto.AccountCodeCC,
                AccountCodeCTA = dto.AccountCodeCTA,
                AccountCodeScrap = dto.AccountCodeScrap,
                WipInitMonth = dto.WipInitMonth,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };

            beasContext.StatementCycles.Add(dbEntity);
            await beasContext.SaveChangesAsync();
            return ExpressionCompileCache.CompileCached<Func<StatementCycleDB, StatementCycleDto>>(StatementCycleMapper.FromDbToDto).Invoke(dbEntity);
        }

        /// <inheritdoc/>
        public async Task<StatementCycleDto> UpdateAsync(string code, StatementCycleDto dto, string currentUser)
        {
            // Tracked load: the change tracker picks up the assignments below, and
            // SaveChangesAsync writes them.
            var dbEntity = await beasContext.StatementCycles.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
                throw new EntityNotFoundException("STATEMENT_CYCLE", code);

            // Code and the created fields are not copied, so an update never renames a cycle or
            // alters its creation record; every field listed is overwritten with whatever the DTO
            // holds.
            dbEntity.Description = dto.Description;
            dbEntity.Current = dto.Current;
            dbEntity.StatementMonth = dto.StatementMonth;
            dbEntity.CalculatedInterest = dto.CalculatedInterest;
            dbEntity.SpaceCost = dto.SpaceCost;
            dbEntity.EnergyCost = dto.EnergyCost;
            dbEntity.WaterCost = dto.WaterCost;
            dbEntity.FiscalYearStart = dto.FiscalYearStart;
            dbEntity.CostCenterGroupId = dto.CostCenterGroupId;
            dbEntity.AutoDistributionKey = dto.AutoDistributionKey;
            dbEntity.BranchId = dto.BranchId;
            dbEntity.AbsorptionCostDistribution = dto.AbsorptionCostDistribution;
            dbEntity.AccountCodeCC = dto.AccountCodeCC;
            dbEntity.AccountCodeCTA = dto.AccountCodeCTA;
            dbEntity.AccountCodeScrap = dto.AccountCodeScrap;
            dbEntity.WipInitMonth = dto.WipInitMonth;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();
            return ExpressionCompileCache.CompileCached<Func<StatementCycleDB, StatementCycleDto>>(StatementCycleMapper.FromDbToDto).Invoke(dbEntity);
        }

        /// <inheritdoc/>
        public async Task DeleteAsync(string code)
        {
            // A code with no matching row throws EntityNotFoundException instead of completing
            // silently.
            var entity = await beasContext.StatementCycles.FirstOrDefaultAsync(x => x.Code == code);
            if (entity == null)
                throw new EntityNotFoundException("STATEMENT_CYCLE", code);

            beasContext.StatementCycles.Remove(entity);
            await beasContext.SaveChangesAsync();
        }

        /// <inheritdoc/>
        public async Task<string?> GetActiveCodeAsync()
        {
            // Returns the trimmed ValueId, or null when this machine has no abr_id row or its
            // value is null.
            var setup = await beasContext.StationSetups.AsNoTracking()
                .FirstOrDefaultAsync(x => x.StationId == ServerStationId && x.VariableId == "abr_id");
            return setup?.ValueId?.Trim();
        }

        /// <inheritdoc/>
        public async Task SetActiveCodeAsync(string code)
        {
            // Upsert: the first call on a machine inserts its abr_id row, and later calls update
            // that row in place; the code is stored as given, untrimmed.
            var setup = await beasContext.StationSetups
                .FirstOrDefaultAsync(x => x.StationId == ServerStationId && x.VariableId == "abr_id");
            if (setup == null)
            {
                setup = new StationSetupDB
                {
                    StationId = ServerStationId,
                    VariableId = "abr_id",
                    ValueId = code,
                };
                beasContext.StationSetups.Add(setup);
            }
            else
            {
                setup.ValueId = code;
            }
            await beasContext.SaveChangesAsync();
        }
    }
}
