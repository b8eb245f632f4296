/*
 * Creates, updates, deletes and looks up links between a QC inspection plan and a parallel plan,
 * each link keyed by item code, customer id, sub item code and sub customer id. Creation trims the
 * four key parts, checks the link with ValidateLinkAsync and the dates with ValidateValidity,
 * rejects a link that FindAsync already finds, then inserts and saves. Update and delete locate
 * the row with FindAsync and throw KeyNotFoundException when it is absent. An update rewrites only
 * the descriptive and validity fields and the modified stamp. Each write saves through the shared
 * context and returns the saved row mapped to a DTO.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcInspectionPlan;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.QcInspectionPlans
{
    public partial class QcInspectionPlanParallelPlansService : IQcInspectionPlanParallelPlansRepository
    {
        private readonly BeasDbContext beasContext;

        public QcInspectionPlanParallelPlansService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public Task<QcInspectionPlanParallelPlanDto?> GetByKeyAsync(
            string itemCode, string customerId, string subItemCode, string subCustomerId)
        {
            // Compares the keys exactly as given, with no trimming, unlike FindAsync; returns null
            // when no link matches.
            return Get().FirstOrDefaultAsync(x =>
                x.ItemCode == itemCode && x.CustomerId == customerId
                && x.SubItemCode == subItemCode && x.SubCustomerId == subCustomerId);
        }

        public async Task<QcInspectionPlanParallelPlanDto> CreateAsync(
            QcInspectionPlanParallelPlanDto dto, string currentUser)
        {
            // Trimmed once here so validation, the duplicate check and the stored row all use the
            // same values; ' A1 ' is saved as 'A1'.
            var itemCode = dto.ItemCode.Trim();
            var customerId = dto.CustomerId.Trim();
            var subItemCode = dto.SubItemCode.Trim();
            var subCustomerId = dto.SubCustomerId.Trim();

            // Link checks run before the date check, so a request with both a bad key and bad
            // dates reports the key problem.
            await ValidateLinkAsync(itemCode, customerId, subItemCode, subCustomerId);
            ValidateValidity(dto);

            // FindAsync also trims the stored columns, so a row stored as 'A1 ' still counts as a
            // duplicate of 'A1'.
            var alreadyLinked = await FindAsync(itemCode, customerId, subItemCode, subCustomerId);
            if (alreadyLinked != null)
            {
                throw new ValidationException($"Plan '{subItemCode}' is already linked as a parallel plan.");
            }

            var now = DateTime.Now;
            var dbEntity = new QcInspectionPlanParallelPlanDB
            {
                ItemCode = itemCode,
                CustomerId = customerId,
                SubItemCode = subItemCode,
                SubCustomerId = subCustomerId,
                Description = dto.Description,
                FromDate = dto.FromDate,
                ToDate = dto.ToDate,
                CardCode = dto.CardCode,
                RuleId = dto.RuleId,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser,
            };

            beasContext.QcInspectionPlanParallelPlans.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // The mapper expression is compiled to a delegate and applied to the in-memory entity
            // instead of querying the row again.
            return QcInspectionPlanParallelPlanMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<QcInspectionPlanParallelPlanDto> UpdateAsync(
            string itemCode, string customerId, string subItemCode, string subCustomerId,
            QcInspectionPlanParallelPlanDto dto, string currentUser)
        {
            // Key fields are never changed by an update; pointing a link at other plans takes a
            // delete and a create.
            var dbEntity = await FindAsync(itemCode, customerId, subItemCode, subCustomerId)
                ?? throw new KeyNotFoundException(
                    $"Parallel plan '{subItemCode}' for QC Inspection Plan '{itemCode}' not found.");

            // Only the dates are checked again; the linked plans are not revalidated.
            ValidateValidity(dto);

            dbEntity.Description = dto.Description;
            dbEntity.FromDate = dto.FromDate;
            dbEntity.ToDate = dto.ToDate;
            dbEntity.CardCode = dto.CardCode;
            dbEntity.RuleId = dto.RuleId;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return QcInspectionPlanParallelPlanMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task DeleteAsync(string itemCode, string customerId, string subItemCode, string subCustomerId)
        {
            var dbEntity = await FindAsync(itemCode, customerId, subItemCode, subCustomerId)
                ?? throw new KeyNotFoundException(
                    $"Parallel plan '{subItemCode}' for QC Inspection Plan '{itemCode}' not found.");

            beasContext.QcInspectionPlanParallelPlans.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        private Task<QcInspectionPlanParallelPlanDB?> FindAsync(
            string itemCode, string customerId, string subItemCode, string subCustomerId)
        {
            // Trims both the stored columns and the arguments, so keys that differ only in leading
            // or trailing spaces match.
            return beasContext.QcInspectionPlanParallelPlans.FirstOrDefaultAsync(x =>
                x.ItemCode.Trim() == itemCode.Trim() && x.CustomerId.Trim() == customerId.Trim()
                && x.SubItemCode.Trim() == subItemCode.Trim() && x.SubCustomerId.Trim() == subCustomerId.Trim());
        }

        private async Task ValidateLinkAsync(
            string itemCode, string customerId, string subItemCode, string subCustomerId)
        {
            // Same item code and customer id on both sides is rejected before any database query.
            if (itemCode == subItemCode && customerId == subCustomerId)
            {
                throw new ValidationException("A plan cannot be its own parallel plan.");
            }

            // Only the stored columns are trimmed here; the arguments are expected to be trimmed
            // already, as CreateAsync does.
            var planExists = await beasContext.QcInspectionPlans.AnyAsync(x =>
                x.ItemCode.Trim() == itemCode && x.CustomerId.Trim() == customerId);
            if (!planExists)
            {
                throw new KeyNotFoundException(
                    $"QC Inspection Plan with ItemCode '{itemCode}' not found.");
            }

            var parallelExists = await beasContext.QcInspectionPlans.AnyAsync(x =>
                x.ItemCode.Trim() == subItemCode && x.CustomerId.Trim() == subCustomerId);
            if (!parallelExists)
            {
                // A missing main plan throws KeyNotFoundException, a missing parallel plan throws
                // ValidationException, so callers can tell the two cases apart.
                throw new ValidationException($"Parallel plan '{subItemCode}' does not exist.");
            }
        }

        private static void ValidateValidity(QcInspectionPlanParallelPlanDto dto)
        {
            // Checked only when both dates are set, so a range open on either side passes; equal
            // dates also pass.
            if (dto.FromDate.HasValue && dto.ToDate.HasValue && dto.ToDate < dto.FromDate)
            {
                throw new ValidationException("The valid-to date cannot be earlier than the valid-from date.");
            }
        }
    }
}
