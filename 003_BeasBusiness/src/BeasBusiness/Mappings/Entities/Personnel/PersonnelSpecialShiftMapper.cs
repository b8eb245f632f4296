/*
 * Maps a person's special-shift rows from the database entity to a DTO and a domain model, and
 * writes domain changes back onto an existing entity through ApplyFields.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Mappings.Entities.Personnel;

internal static class PersonnelSpecialShiftMapper
{
    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// shiftDescription comes from the caller and is stored unchanged. A null SchichtId reads as an
    /// empty string.
    /// </summary>
    public static PersonnelSpecialShiftDto ToDto(PersonnelSpecialShiftDB db, string? shiftDescription) => new()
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

    public static PersonnelSpecialShiftDomain FromDtoToDomain(PersonnelSpecialShiftDto dto) => new()
    {
        PersId = dto.PersId,
        DatumId = dto.DatumId,
        DateTo = dto.DateTo,
        SchichtId = dto.SchichtId,
        Information = dto.Information
    };

    /// <summary>
    /// Writes only DateTo, SchichtId and Information. A blank SchichtId is stored as null here,
    /// although ToDto reads a null SchichtId as empty.
    /// </summary>
    public static void ApplyFields(PersonnelSpecialShiftDomain domain, PersonnelSpecialShiftDB db)
    {
        db.DateTo = domain.DateTo;
        db.SchichtId = Trimmed(domain.SchichtId);
        db.Information = Trimmed(domain.Information);
    }
}
