/*
 * Converts calculation schema records in two steps. An expression tree turns the stored row into a
 * transfer object, and a plain method turns that object into the domain model. Because the first
 * step is an expression rather than a compiled delegate, a LINQ provider can fold it into its
 * query. The second step runs in memory on objects that are already loaded.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.CalculationSchema;

namespace BeasBusiness.Mappings.Entities.CalculationSchema;

internal static class CalculationSchemaMapper
{
    /// <summary>
    /// Code is trimmed of surrounding spaces. Each flag column becomes true only when it equals 1,
    /// so 0, 2 or any other value maps to false. For example, LockChange 1 gives true and 0 gives
    /// false.
    /// </summary>
    public static readonly Expression<Func<CalculationSchemaDB, CalculationSchemaDto>> FromDbToDto = db => new CalculationSchemaDto
    {
        Code = db.Code.Trim(),
        Description = db.Description,
        Info = db.Info,
        UDF1 = db.UDF1,
        UDF2 = db.UDF2,
        UDF3 = db.UDF3,
        UDF4 = db.UDF4,
        CalculateSubassembly = db.CalculateSubassembly == 1,
        SchemaBySubassembly = db.SchemaBySubassembly == 1,
        LockChange = db.LockChange == 1,
        DisableSchemaView = db.DisableSchemaView == 1,
        CalculateAutomatic = db.CalculateAutomatic == 1,
        NoBestOffers = db.NoBestOffers == 1,
        UseActualPrice = db.UseActualPrice == 1,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser
    };

    /// <summary>
    /// Copies the converted values across but leaves out the created and modified timestamps and
    /// users, so the domain object carries no audit data.
    /// </summary>
    public static CalculationSchemaDomain FromDtoToDomain(CalculationSchemaDto dto) => new()
    {
        Code = dto.Code,
        Description = dto.Description,
        Info = dto.Info,
        UDF1 = dto.UDF1,
        UDF2 = dto.UDF2,
        UDF3 = dto.UDF3,
        UDF4 = dto.UDF4,
        CalculateSubassembly = dto.CalculateSubassembly,
        SchemaBySubassembly = dto.SchemaBySubassembly,
        LockChange = dto.LockChange,
        DisableSchemaView = dto.DisableSchemaView,
        CalculateAutomatic = dto.CalculateAutomatic,
        NoBestOffers = dto.NoBestOffers,
        UseActualPrice = dto.UseActualPrice
    };
}
