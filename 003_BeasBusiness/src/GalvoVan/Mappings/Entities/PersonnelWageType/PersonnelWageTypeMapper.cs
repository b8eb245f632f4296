using BeasBusiness.Models.PersonnelWageType;

namespace BeasBusiness.Mappings.Entities.PersonnelWageType;

/// <summary>
/// Maps PERS wage-type time bookings (PRSTUNDE) between the lightweight
/// PersonnelWageTypeDomain and the wiki contract PersonnelWageTypeDto.
/// </summary>
internal static class PersonnelWageTypeMapper
{
    /// <summary>
    /// Blank text becomes null, so the contract never carries whitespace-only values.
    /// </summary>
    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value!.Trim();

    /// <summary>Projects a core result row onto the wiki contract DTO.</summary>
    public static PersonnelWageTypeDto ToDto(PersonnelWageTypeRow row) =>
        new()
        {
            PersId = row.Row.PersId.Trim(),
            DateId = row.Row.DateId,
            CountId = row.Row.CountId,
            Jahr = row.Row.DateId.Year,
            Monat = row.Row.DateId.Month,
            WageType = Trimmed(row.Row.WageType),
            AbsenceTypeId = Trimmed(row.Row.AbsenceTypeId),
            CostCenterId = Trimmed(row.Row.CostCenterId),
            CostCarrierId = Trimmed(row.Row.CostCarrierId),
            Hours = row.Row.Hours,
            Days = row.Row.Days,
            AdditionalValue = row.Row.AdditionalValue,
            Information = Trimmed(row.Row.Information),
            Locked = row.Row.Locked,
            UDF1 = Trimmed(row.Row.UDF1),
            UDF2 = Trimmed(row.Row.UDF2),
            UDF3 = Trimmed(row.Row.UDF3),
            UDF4 = Trimmed(row.Row.UDF4),
            Description = Trimmed(row.Description),
            Color = row.Color,
            BitmapId = Trimmed(row.BitmapId)
        };

    /// <summary>Builds the core domain model used by the core service.</summary>
    public static PersonnelWageTypeDomain FromDtoToDomain(PersonnelWageTypeDto dto) =>
        new()
        {
            PersId = dto.PersId?.Trim() ?? string.Empty,
            Jahr = dto.Jahr,
            Monat = dto.Monat,
            WageType = dto.WageType,
            AbsenceTypeId = dto.AbsenceTypeId,
            CostCenterId = dto.CostCenterId,
            CostCarrierId = dto.CostCarrierId,
            Hours = dto.Hours,
            Days = dto.Days,
            AdditionalValue = dto.AdditionalValue,
            Information = dto.Information,
            Locked = dto.Locked,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4
        };

    /// <summary>
    /// Copies the user-editable core fields from the domain model onto the
    /// resolved DB row. Identity, date and audit columns keep their current values.
    /// </summary>
    public static void ApplyFields(PersonnelWageTypeDomain domain, PersonnelWageTypeDB db)
    {
        // PersId, DateId and CountId are not written. They form the booking's identity, and Jahr
        // and Monat are not stored separately.
        db.WageType = Trimmed(domain.WageType);
        db.AbsenceTypeId = Trimmed(domain.AbsenceTypeId);
        db.CostCenterId = Trimmed(domain.CostCenterId);
        db.CostCarrierId = Trimmed(domain.CostCarrierId);
        db.Hours = domain.Hours;
        db.Days = domain.Days;
        db.AdditionalValue = domain.AdditionalValue;
        db.Information = Trimmed(domain.Information);
        db.Locked = domain.Locked;
        db.UDF1 = Trimmed(domain.UDF1);
        db.UDF2 = Trimmed(domain.UDF2);
        db.UDF3 = Trimmed(domain.UDF3);
        db.UDF4 = Trimmed(domain.UDF4);
    }
}
