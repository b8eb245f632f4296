using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcInspectionPlan;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcInspectionPlans;

/// <summary>
/// CRUD service for the PER-LOT sampling rows of QC Inspection Plans
/// (<see cref="QcInspectionPlanSamplingDB"/>). Sampling is keyed by the lot-size range
/// (<c>FromQuantity</c>) within a plan.
///
/// The service ignores any customer/charge in the DTO: every row is stored with a blank
/// customer and charge key. The shared <see cref="FindAsync"/> pins the blank key in
/// every predicate.
///
///   - <see cref="ValidateAndNormalize"/>: a negative from-quantity or sample size is
///     rejected, and the Type is normalized (null -> '') against the '' and 'F' codes.
///
///   - the duplicate check on (plan, FromQuantity) in <see cref="CreateAsync"/> prevents
///     two identical lot-size ranges for the same plan.
/// </summary>
public partial class QcInspectionPlanSamplingsService(BeasDbContext beasContext)
    : IQcInspectionPlanSamplingsRepository
{
    /// <summary>
    /// Sampling Type codes: '' means "one sample per <c>fromQuantity</c> pieces", 'F'
    /// means a fixed number of samples.
    /// </summary>
    private const string TypePerQuantity = "";
    private const string TypeFixed = "F";

    public Task<QcInspectionPlanSamplingDto?> GetByKeyAsync(string itemCode, decimal fromQuantity)
    {
        return Get()
            .FirstOrDefaultAsync(x => x.ItemCode == itemCode && x.FromQuantity == fromQuantity);
    }

    public async Task<QcInspectionPlanSamplingDto> CreateAsync(
        QcInspectionPlanSamplingDto dto,
        string currentUser)
    {
        // The trimmed code is used both for the plan lookup and as the stored key.
        var itemCode = dto.ItemCode.Trim();

        var planExists = await beasContext.QcInspectionPlans
            .AnyAsync(x => x.ItemCode == itemCode);

        if (!planExists)
        {
            throw new KeyNotFoundException($"QC Inspection Plan with ItemCode '{itemCode}' not found.");
        }

        // Validation runs only after the plan is known to exist, so a missing plan reports
        // not-found even when the values are also invalid.
        ValidateAndNormalize(dto);

        // Same predicate as FindAsync, so a row that blocks creation here is exactly the one
        // Update and Delete would find. Runs after validation, which rejects a negative
        // FromQuantity before any duplicate lookup.
        var duplicate = await beasContext.QcInspectionPlanSamplings.AnyAsync(x =>
            x.ItemCode == itemCode &&
            x.FromQuantity == dto.FromQuantity &&
            x.CustomerId.Trim() == "" &&
            x.ChargeId.Trim() == "");

        if (duplicate)
        {
            throw new ValidationException($"A sampling row for the from-quantity '{dto.FromQuantity}' already exists.");
        }

        // One timestamp for both pairs, so a new row always has equal created and modified values.
        var now = DateTime.Now;
        var dbEntity = new QcInspectionPlanSamplingDB
        {
            ItemCode       = itemCode,
            CustomerId     = "",
            ChargeId       = "",
            FromQuantity   = dto.FromQuantity,
            Type           = dto.Type,
            SampleSize     = dto.SampleSize,
            Info           = dto.Info,
            CreatedTimestamp  = now,
            CreatedUser       = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser      = currentUser
        };

        beasContext.QcInspectionPlanSamplings.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // The mapper expression is compiled on every call. It maps the entity just saved,
        // including its audit fields.
        return QcInspectionPlanSamplingMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    public async Task<QcInspectionPlanSamplingDto> UpdateAsync(
        string itemCode,
        decimal fromQuantity,
        QcInspectionPlanSamplingDto dto,
        string currentUser)
    {
        var dbEntity = await FindAsync(itemCode, fromQuantity);

        if (dbEntity is null)
        {
            throw new KeyNotFoundException($"Sampling row '{fromQuantity}' for QC Inspection Plan '{itemCode}' not found.");
        }

        ValidateAndNormalize(dto);

        // Update the sampling's editable fields (not the key).
        dbEntity.Type              = dto.Type;
        dbEntity.SampleSize        = dto.SampleSize;
        dbEntity.Info              = dto.Info;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser      = currentUser;
        await beasContext.SaveChangesAsync();

        return QcInspectionPlanSamplingMapper.FromDbToDto.Compile().Invoke(dbEntity);
    }

    public async Task DeleteAsync(string itemCode, decimal fromQuantity)
    {
        var dbEntity = await FindAsync(itemCode, fromQuantity);

        if (dbEntity is null)
        {
            throw new KeyNotFoundException($"Sampling row '{fromQuantity}' for QC Inspection Plan '{itemCode}' not found.");
        }

        // Only the single matched row with blank customer and charge is removed. Rows with other
        // keys under the same plan are left untouched.
        beasContext.QcInspectionPlanSamplings.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    private Task<QcInspectionPlanSamplingDB?> FindAsync(string itemCode, decimal fromQuantity)
    {
        // Trim lets keys stored as padded blanks count as blank, so rows saved as "" or as spaces
        // both match.
        return beasContext.QcInspectionPlanSamplings.FirstOrDefaultAsync(x =>
            x.ItemCode == itemCode &&
            x.FromQuantity == fromQuantity &&
            x.CustomerId.Trim() == "" &&
            x.ChargeId.Trim() == "");
    }

    /// <summary>
    /// Rejects obviously wrong sampling values. Negative from-quantity or sample size are
    /// meaningless, and the Type must be a known sampling-type code. Type is normalized so
    /// that a null/blank value coerces to '' (the per-quantity code).
    /// </summary>
    private static void ValidateAndNormalize(QcInspectionPlanSamplingDto dto)
    {
        if (dto.FromQuantity < 0)
        {
            throw new ValidationException("The from-quantity must be 0 or greater.");
        }

        // A padded value normalizes before the check: " F " becomes "F", and null or "  " becomes
        // "".
        var type = (dto.Type ?? string.Empty).Trim();

        // The comparison is case-sensitive, so a lowercase "f" is rejected rather than coerced.
        if (type != TypePerQuantity && type != TypeFixed)
        {
            throw new ValidationException(
                $"Type '{type}' is invalid — allowed: blank (one sample per x pieces) or '{TypeFixed}' (fixed sample count).");
        }

        // The caller's DTO is changed in place, so Create and Update store the trimmed code.
        dto.Type = type;

        // A null sample size passes and is stored as null. Only an explicit negative value is
        // rejected.
        if (dto.SampleSize.HasValue && dto.SampleSize.Value < 0)
        {
            throw new ValidationException("The sample size must be 0 or greater.");
        }
    }
}
