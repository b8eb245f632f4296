/*
 * Reads, creates, updates and deletes statement cycles by code, stamping each write with the user
 * and the local time. Every method maps the database entity to a DTO by compiling the mapper
 * expression. The active cycle code is stored in the station setup under abr_id, in a row keyed by
 * this server's machine name. It can be read or set without touching the cycle table, and
 * SetActiveCodeAsync does not check that the code exists.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.StatementCycle;
using BeasBusiness.Models.StatementCycle;
using BeasBusiness.Models.StationSetup;
using BeasBusiness.Services.Repositories;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.StatementCycles
{
    public class StatementCyclesService : Repositories.Entities.IStatementCyclesRepository
    {
        private readonly BeasDbContext beasContext;

        public StatementCyclesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<StatementCycleDto> GetByKeyAsync(string code)
        {
            var entity = await beasContext.StatementCycles.AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);
            // A missing code returns null here, whereas UpdateAsync and DeleteAsync throw
            // KeyNotFoundException.
            return entity is null ? null : StatementCycleMapper.FromDbToDto.Compile()(entity);
        }

        public async Task<StatementCycleDto> CreateAsync(StatementCycleDto dto, string currentUser)
        {
            // A single timestamp fills both the created and the modified fields, so a new row
            // starts with equal values.
            var now = DateTime.Now;

            // Code is trimmed only here, while lookups elsewhere match the code exactly as passed.
            // So a cycle created as 'A1 ' is found again only by 'A1'.
            var dbEntity = new StatementCycleDB
            {
                Code = dto.Code.Trim(),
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
                ModifiedUser = currentUser
            };

            beasContext.StatementCycles.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return StatementCycleMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<StatementCycleDto> UpdateAsync(string code, StatementCycleDto dto, string currentUser)
        {
            // The entity is loaded with change tracking, unlike in GetByKeyAsync, so the
            // assignments below are detected and written by SaveChangesAsync.
            var dbEntity = await beasContext.StatementCycles
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity is null)
                throw new KeyNotFoundException($"StatementCycle with code '{code}' not found.");

            // Every field except Code and the created pair is overwritten from the DTO, so the key
            // and the creation stamp survive an update.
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
            return StatementCycleMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var entity = await beasContext.StatementCycles
                .FirstOrDefaultAsync(x => x.Code == code);

            if (entity is null)
                throw new KeyNotFoundException($"StatementCycle with code '{code}' not found.");

            // Remove only marks the entity; the row is deleted by the save that follows.
            beasContext.StatementCycles.Remove(entity);
            await beasContext.SaveChangesAsync();
        }

        // The active code is kept per station in the station setup (abr_id).
        private static readonly string ServerStationId = Environment.MachineName;

        public async Task<string> GetActiveCodeAsync()
        {
            // Finds this machine's abr_id row and returns its value trimmed, or null when the row
            // or its value is missing.
            var setup = await beasContext.StationSetups.AsNoTracking()
                .FirstOrDefaultAsync(x => x.StationId == ServerStationId && x.VariableId == "abr_id");
            return setup?.ValueId?.Trim();
        }

        public async Task SetActiveCodeAsync(string code)
        {
            // The row is tracked here so that changing ValueId in the else branch is saved.
            var setup = await beasContext.StationSetups
                .FirstOrDefaultAsync(x => x.StationId == ServerStationId && x.VariableId == "abr_id");

            // The first call on a machine inserts the abr_id row, and later calls overwrite its
            // value. The code is stored untrimmed, and GetActiveCodeAsync trims it on read.
            if (setup is null)
            {
                setup = new StationSetupDB { StationId = ServerStationId, VariableId = "abr_id", ValueId = code };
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
