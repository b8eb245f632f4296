/*
 * Creates, reads, updates and deletes overhead-cost rows in BeasDbContext, keyed by an integer
 * booking number. Create and update both map the incoming DTO to a domain object and call Validate
 * before touching the database. They then copy the DTO onto the entity with ApplyDto, so both
 * paths persist the same set of fields. Create also requires the trimmed schema code to exist
 * among the calculation schemas, and it allocates its key through OverheadCostKeys. Each create
 * and update ends by re-reading the row through GetByKeyAsync, so callers get back the shape the
 * Get() query produces.
 */
using BeasBusiness.Components;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.OverheadCost;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.OverheadCost;

public partial class OverheadCostsService : IOverheadCostsRepository
{
    private readonly BeasDbContext beasContext;

    public OverheadCostsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<OverheadCostDto?> GetByKeyAsync(int buchNrId)
    {
        // Filters the Get() query by booking number and returns null when no row carries that
        // number.
        return Get().FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);
    }

    public async Task<OverheadCostDto> CreateAsync(OverheadCostDto dto, string currentUser)
    {
        OverheadCostDomain domain = OverheadCostMapper.FromDtoToDomain(dto);
        // Validation runs on the domain copy before any query, so an invalid DTO throws without
        // reading or writing data.
        domain.Validate();

        // The schema code is trimmed before the lookup and stored trimmed, so ' S1 ' is checked
        // and saved as 'S1'; ApplyDto never writes SchemaId, so this is the only place it is set.
        string schemaId = domain.SchemaId.Trim();
        bool schemaExists = await beasContext.CalculationSchemas.AnyAsync(x => x.Code == schemaId);
        if (!schemaExists)
        {
            throw new InvalidOperationException($"Calculation schema '{schemaId}' does not exist.");
        }

        // The next booking number is the current maximum plus one, so with rows 1, 2 and 7 the new
        // entry gets 8. It is allocated and saved inside one OverheadCostKeys.WriteAsync call, so
        // two creates at the same moment cannot take the same number.
        int createdId = await OverheadCostKeys.WriteAsync(beasContext, async () =>
        {
            int nextBuchNrId = await OverheadCostKeys.NextAsync(beasContext);
            // One timestamp fills both the created and the modified fields, so a fresh row starts
            // with equal values.
            DateTime now = DateTime.Now;

            OverheadCostDB dbEntity = new OverheadCostDB
            {
                BuchNrId = nextBuchNrId,
                SchemaId = schemaId,
                Designation = dto.Designation,
                Question = dto.Question,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            // Runs after the initializer, so Designation and Question are written again from the
            // DTO; ApplyDto does not touch the key, SchemaId or the audit fields set above.
            ApplyDto(dbEntity, dto);
            beasContext.OverheadCosts.Add(dbEntity);
            await beasContext.SaveChangesAsync();
            return nextBuchNrId;
        });

        // The row was just saved under createdId, so the lookup is expected to find it; the
        // null-forgiving operator only silences the nullable return type.
        return (await GetByKeyAsync(createdId))!;
    }

    public async Task<OverheadCostDto> UpdateAsync(int buchNrId, OverheadCostDto dto, string currentUser)
    {
        OverheadCostDomain domain = OverheadCostMapper.FromDtoToDomain(dto);
        domain.Validate();

        // Loaded with tracking, so the property changes below are picked up by SaveChangesAsync; a
        // missing number throws KeyNotFoundException.
        OverheadCostDB dbEntity = await beasContext.OverheadCosts
            .FirstOrDefaultAsync(x => x.BuchNrId == buchNrId)
            ?? throw new KeyNotFoundException($"Overhead cost with booking number '{buchNrId}' not found.");

        // ApplyDto leaves BuchNrId, SchemaId and the created fields alone, so an update cannot
        // move a row to another key or schema.
        ApplyDto(dbEntity, dto);
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return (await GetByKeyAsync(buchNrId))!;
    }

    public async Task DeleteAsync(int buchNrId)
    {
        // An unknown number throws KeyNotFoundException before anything is removed.
        OverheadCostDB dbEntity = await beasContext.OverheadCosts
            .FirstOrDefaultAsync(x => x.BuchNrId == buchNrId)
            ?? throw new KeyNotFoundException($"Overhead cost with booking number '{buchNrId}' not found.");

        beasContext.OverheadCosts.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Copies each editable DTO field onto the entity and converts the boolean flags to the column
    /// formats: two become 'J'/'N' text and two become 1/0 integers.
    /// </summary>
    private static void ApplyDto(OverheadCostDB dbEntity, OverheadCostDto dto)
    {
        dbEntity.SortOrder = dto.SortOrder;
        dbEntity.Designation = dto.Designation;
        dbEntity.Type = dto.Type;
        dbEntity.Question = dto.Question;
        dbEntity.Value = dto.Value;
        dbEntity.MarginalCostPercent = dto.MarginalCostPercent;
        dbEntity.FullCostPercent = dto.FullCostPercent;
        dbEntity.MarketCostPercent = dto.MarketCostPercent;
        dbEntity.MarginalCostValue = dto.MarginalCostValue;
        dbEntity.FullCostValue = dto.FullCostValue;
        dbEntity.MarginalCostPerPiece = dto.MarginalCostPerPiece;
        dbEntity.FullCostPerPiece = dto.FullCostPerPiece;
        dbEntity.MarketCostValue = dto.MarketCostValue;
        dbEntity.PercentReference = dto.PercentReference;
        dbEntity.PercentReferenceToFixed = dto.PercentReferenceToFixed;
        dbEntity.PercentDiscountSurcharge = dto.PercentDiscountSurcharge;
        dbEntity.AccountDebit = dto.AccountDebit;
        dbEntity.AccountMarginalCost = dto.AccountMarginalCost;
        dbEntity.AccountFullCost = dto.AccountFullCost;
        dbEntity.AccountManufacturing = dto.AccountManufacturing;
        dbEntity.AccountWip = dto.AccountWip;
        dbEntity.UDF1 = dto.UDF1;
        dbEntity.UDF2 = dto.UDF2;
        dbEntity.UDF3 = dto.UDF3;
        dbEntity.UDF4 = dto.UDF4;
        dbEntity.SumRange = dto.SumRange;
        dbEntity.Reference = dto.Reference;
        dbEntity.TimeTypeIdOrGroup = dto.TimeTypeIdOrGroup;
        // true is stored as 'J' and false as 'N'; VisibleTime below uses the same convention.
        dbEntity.PrecalculationDefault = dto.PrecalculationDefault ? "J" : "N";
        dbEntity.Bitmap = dto.Bitmap;
        dbEntity.Color = dto.Color;
        dbEntity.SaveAs = dto.SaveAs;
        dbEntity.ScriptId = dto.ScriptId;
        dbEntity.Price1 = dto.Price1;
        dbEntity.Price2 = dto.Price2;
        dbEntity.Price3 = dto.Price3;
        dbEntity.Price4 = dto.Price4;
        // Any value other than false gives 1, so only an explicit false stores 0; if the property
        // is nullable, null also stores 1.
        dbEntity.CalculateInPrecalculation = dto.CalculateInPrecalculation != false ? 1 : 0;
        dbEntity.CalculateInPostcalculation = dto.CalculateInPostcalculation != false ? 1 : 0;
        dbEntity.TimeTarget = dto.TimeTarget;
        dbEntity.TimeActual = dto.TimeActual;
        dbEntity.SumPriceType = dto.SumPriceType;
        dbEntity.VisibleTime = dto.VisibleTime ? "J" : "N";
    }
}
