/*
 * Reads and maintains milestone records, each identified by its code. Reads come back as DTOs
 * through MilestoneMapper.FromDbToDto, used as a query projection in Get and applied to a single
 * loaded row everywhere else. Create trims the code and rejects duplicates. Update changes every
 * field except the code. Delete first makes sure no operation, item routing or work order routing
 * still points at the code.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Milestone;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Milestone;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Milestones
{
    public class MilestonesService : IMilestonesRepository
    {
        /// <summary>
        /// The mapper expression goes to Select as a query projection, so callers compose further
        /// filters onto an untracked query.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Milestone.MilestoneDto> Get() => beasContext.Milestones.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Milestone.MilestoneMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;
        public MilestonesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Matches the code exactly, with no trimming. Returns null instead of throwing when
        /// nothing matches.
        /// </summary>
        public async Task<MilestoneDto?> GetByKeyAsync(string code)
        {
            MilestoneDB? dbEntity = await beasContext.Milestones.AsNoTracking().FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
            {
                return null;
            }
            return ExpressionCompileCache.CompileCached(MilestoneMapper.FromDbToDto).Invoke(dbEntity);
        }

        /// <summary>
        /// The code is trimmed before both the duplicate check and the insert, so " M1 " is stored
        /// as "M1" and clashes with an existing "M1". Both the created and modified stamps get the
        /// same timestamp.
        /// </summary>
        public async Task<MilestoneDto> CreateAsync(MilestoneDto dto, string currentUser)
        {

            string code = dto.Code.Trim();
            if (await beasContext.Milestones.AnyAsync(x => x.Code == code))
            {
                throw new AlreadyExistsException("MILESTONE", code);
            }

            DateTime now = DateTime.Now;
            MilestoneDB dbEntity = new MilestoneDB
            {
                Code = code,
                Description = dto.Description,
                BitmapName = dto.BitmapName,
                GroupId = dto.GroupId,
                ReceiptUser1 = dto.ReceiptUser1,
                ReceiptUser2 = dto.ReceiptUser2,
                ReceiptText = dto.ReceiptText,
                AlarmDay = dto.AlarmDay,
                DaysAfter = dto.DaysAfter,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.Milestones.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache.CompileCached(MilestoneMapper.FromDbToDto).Invoke(dbEntity);
        }

        public async Task<MilestoneDto> UpdateAsync(string code, MilestoneDto dto, string currentUser)
        {
            // Loaded with tracking so that the property assignments below are detected and written
            // by SaveChangesAsync. The key is matched untrimmed, unlike in CreateAsync.
            MilestoneDB? dbEntity = await beasContext.Milestones.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
            {
                throw new EntityNotFoundException("MILESTONE", code);
            }

            dbEntity.Description = dto.Description;
            dbEntity.BitmapName = dto.BitmapName;
            dbEntity.GroupId = dto.GroupId;
            dbEntity.ReceiptUser1 = dto.ReceiptUser1;
            dbEntity.ReceiptUser2 = dto.ReceiptUser2;
            dbEntity.ReceiptText = dto.ReceiptText;
            dbEntity.AlarmDay = dto.AlarmDay;
            dbEntity.DaysAfter = dto.DaysAfter;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();
            return ExpressionCompileCache.CompileCached(MilestoneMapper.FromDbToDto).Invoke(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            MilestoneDB? dbEntity = await beasContext.Milestones.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
            {
                throw new EntityNotFoundException("MILESTONE", code);
            }

            // Existence is checked before references, so an unknown code reports not-found rather
            // than in-use.
            await EnsureNotReferencedAsync(code);

            beasContext.Milestones.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        private async Task EnsureNotReferencedAsync(string code)
        {
            // Every referencing table is checked before throwing, so one exception lists all
            // users. For example, a code used by operations and work order routings yields
            // OPERATION and WORK_ORDER_OPERATION.
            List<string> usedBy = new List<string>();
            if (await beasContext.Operations.AnyAsync(x => x.Milestone == code))
            {
                usedBy.Add("OPERATION");
            }
            if (await beasContext.ItemRoutings.AnyAsync(x => x.Milestone == code))
            {
                usedBy.Add("ITEM_ROUTING");
            }
            if (await beasContext.WorkOrderRoutings.AnyAsync(x => x.Milestone == code))
            {
                usedBy.Add("WORK_ORDER_OPERATION");
            }

            if (usedBy.Count > 0)
            {
                throw new EntityInUseException("MILESTONE", new object[] { code }, usedBy.ToArray());
            }
        }

    }
}
