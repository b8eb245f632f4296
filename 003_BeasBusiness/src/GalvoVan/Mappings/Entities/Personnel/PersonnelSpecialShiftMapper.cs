using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Mappings.Entities.Personnel;

/// <summary>
/// Maps PERS special-date entries between the DB/domain shapes and the UI-facing
/// PersonnelSpecialShiftDto. The ShiftDescription display string is resolved
/// separately, so it is passed in.
/// </summary>
internal static class PersonnelSpecialShiftMapper
{
    /// <summary>
    /// Same blank-to-null rule as the other mappers. Whitespace-only input is stored as null.
    /// </summary>
    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value!.Trim();

    /// <summary>Projects a DB row onto the UI-facing DTO together with its shift description.</summary>
    public static PersonnelSpecialShiftDto ToDto(PersonnelSpecialShiftDB db, string? shiftDescription) =>
        new()
        {
            PersId = db.PersId.Trim(),
            DatumId = db.DatumId,
            DateTo = db.DateTo,
            SchichtId = (db.SchichtId ?? string.Empty).Trim(),
            Information = db.Information?.Trim(),
            ShiftDescription = shiftDescription,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>Builds the core domain model used by the core service.</summary>
    public static PersonnelSpecialShiftDomain FromDtoToDomain(PersonnelSpecialShiftDto dto) =>
        new()
        {
            PersId = dto.PersId,
            DatumId = dto.DatumId,
            DateTo = dto.DateTo,
            SchichtId = dto.SchichtId,
            Information = dto.Information
        };

    /// <summary>
    /// Copies the user-editable core fields from the domain model onto the
    /// resolved DB row. Only DateTo, SchichtId and Information are written;
    /// identity columns and audit fields keep their current values.
    /// </summary>
    public static void ApplyFields(PersonnelSpecialShiftDomain domain, PersonnelSpecialShiftDB db)
    {
        // DatumId and PersId form the row identity, so they are not written. The end date, shift
        // and note are the only editable values.
        db.DateTo = domain.DateTo;
        // A blank SchichtId becomes null in the row, while ToDto shows a null SchichtId as an
        // empty string. A round trip therefore turns an empty string into null.
        db.SchichtId = Trimmed(domain.SchichtId);
        db.Information = Trimmed(domain.Information);
    }
}
