/*
 * Converts personnel shift-rule data between three shapes: a DB row becomes a DTO, a DTO becomes a
 * domain model, and a domain model is written back onto a DB row that the caller has already
 * loaded. ToDto trims text but keeps empty strings as empty. FromDtoToDomain copies values with no
 * trimming. ApplyFields is where blank text becomes null, except StdRglId, which becomes an empty
 * string. Audit fields only travel outward in ToDto, so the write path never touches them.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Mappings.Entities.Personnel;

/// <summary>
/// Maps PERS shift/rule rows between the DB/domain shapes and the UI-facing
/// PersonnelShiftModelDto.
/// </summary>
internal static class PersonnelShiftModelMapper
{
    /// <summary>
    /// Returns null for null, empty or whitespace-only input, and otherwise the trimmed text. For
    /// example, "  A1 " gives "A1" and "   " gives null. The null-forgiving operator only quiets
    /// the compiler, since the IsNullOrWhiteSpace check has already ruled out null.
    /// </summary>
    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value!.Trim();

    /// <summary>Projects a DB row onto the UI-facing DTO, carrying audit metadata.</summary>
    public static PersonnelShiftModelDto ToDto(PersonnelRuleWorkingTimeDB db)
    {
        // PersId is trimmed with no null check, so a row with a null PersId throws here. StdRglId
        // is coalesced to empty, so the DTO never carries null for it. The other strings use
        // ?.Trim(), so null stays null, but "   " becomes "" rather than null, which differs from
        // what ApplyFields would store. Dates, numbers and audit values are copied unchanged.
        return new PersonnelShiftModelDto
        {
            PersId = db.PersId.Trim(),
            VonDatum = db.VonDatum,
            BisDatum = db.BisDatum,
            StdRglId = (db.StdRglId ?? string.Empty).Trim(),
            ReportName = db.ReportName?.Trim(),
            RglMo = db.RglMo?.Trim(),
            RglDi = db.RglDi?.Trim(),
            RglMi = db.RglMi?.Trim(),
            RglDo = db.RglDo?.Trim(),
            RglFr = db.RglFr?.Trim(),
            RglSa = db.RglSa?.Trim(),
            RglSo = db.RglSo?.Trim(),
            AbwMo = db.AbwMo?.Trim(),
            AbwDi = db.AbwDi?.Trim(),
            AbwMi = db.AbwMi?.Trim(),
            AbwDo = db.AbwDo?.Trim(),
            AbwFr = db.AbwFr?.Trim(),
            AbwSa = db.AbwSa?.Trim(),
            AbwSo = db.AbwSo?.Trim(),
            RglArt = db.RglArt,
            RglRotier1 = db.RglRotier1?.Trim(),
            RglRotier2 = db.RglRotier2?.Trim(),
            RglRotier3 = db.RglRotier3?.Trim(),
            RglRotier4 = db.RglRotier4?.Trim(),
            RglRotierDatum = db.RglRotierDatum,
            RglAusw1 = db.RglAusw1?.Trim(),
            RglAusw2 = db.RglAusw2?.Trim(),
            RglAusw3 = db.RglAusw3?.Trim(),
            RglAusw4 = db.RglAusw4?.Trim(),
            RglAusw5 = db.RglAusw5?.Trim(),
            RglAusw6 = db.RglAusw6?.Trim(),
            Ueber1Zeit = db.Ueber1Zeit?.Trim(),
            Ueber1BisStd = db.Ueber1BisStd,
            Ueber1BisProzent = db.Ueber1BisProzent,
            Ueber2BisStd = db.Ueber2BisStd,
            Ueber2BisProzent = db.Ueber2BisProzent,
            Ueber3BisStd = db.Ueber3BisStd,
            Ueber3BisProzent = db.Ueber3BisProzent,
            Ueber4BisStd = db.Ueber4BisStd,
            Ueber4BisProzent = db.Ueber4BisProzent,
            Sollstunden = db.Sollstunden,
            Maxkonto = db.Maxkonto,
            Solltgstunden1 = db.Solltgstunden1,
            Solltgstunden2 = db.Solltgstunden2,
            Solltgstunden3 = db.Solltgstunden3,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }

    /// <summary>Builds the core domain model used by the core service.</summary>
    public static PersonnelShiftModelDomain FromDtoToDomain(PersonnelShiftModelDto dto) =>
        new()
        {
            PersId = dto.PersId,
            VonDatum = dto.VonDatum,
            BisDatum = dto.BisDatum,
            StdRglId = dto.StdRglId,
            ReportName = dto.ReportName,
            RglMo = dto.RglMo,
            RglDi = dto.RglDi,
            RglMi = dto.RglMi,
            RglDo = dto.RglDo,
            RglFr = dto.RglFr,
            RglSa = dto.RglSa,
            RglSo = dto.RglSo,
            AbwMo = dto.AbwMo,
            AbwDi = dto.AbwDi,
            AbwMi = dto.AbwMi,
            AbwDo = dto.AbwDo,
            AbwFr = dto.AbwFr,
            AbwSa = dto.AbwSa,
            AbwSo = dto.AbwSo,
            RglArt = dto.RglArt,
            RglRotier1 = dto.RglRotier1,
            RglRotier2 = dto.RglRotier2,
            RglRotier3 = dto.RglRotier3,
            RglRotier4 = dto.RglRotier4,
            RglRotierDatum = dto.RglRotierDatum,
            RglAusw1 = dto.RglAusw1,
            RglAusw2 = dto.RglAusw2,
            RglAusw3 = dto.RglAusw3,
            RglAusw4 = dto.RglAusw4,
            RglAusw5 = dto.RglAusw5,
            RglAusw6 = dto.RglAusw6,
            Ueber1Zeit = dto.Ueber1Zeit,
            Ueber1BisStd = dto.Ueber1BisStd,
            Ueber1BisProzent = dto.Ueber1BisProzent,
            Ueber2BisStd = dto.Ueber2BisStd,
            Ueber2BisProzent = dto.Ueber2BisProzent,
            Ueber3BisStd = dto.Ueber3BisStd,
            Ueber3BisProzent = dto.Ueber3BisProzent,
            Ueber4BisStd = dto.Ueber4BisStd,
            Ueber4BisProzent = dto.Ueber4BisProzent,
            Sollstunden = dto.Sollstunden,
            Maxkonto = dto.Maxkonto,
            Solltgstunden1 = dto.Solltgstunden1,
            Solltgstunden2 = dto.Solltgstunden2,
            Solltgstunden3 = dto.Solltgstunden3
        };

    /// <summary>
    /// Copies the user-editable core fields from the domain model onto the
    /// resolved DB row. PersId, VonDatum and audit columns keep their current values.
    /// </summary>
    public static void ApplyFields(PersonnelShiftModelDomain domain, PersonnelRuleWorkingTimeDB db)
    {
        // PersId and VonDatum are never assigned, so a changed VonDatum on the domain model is not
        // persisted. The caller must pass the row that already matches them.
        db.BisDatum = domain.BisDatum;
        // A blank StdRglId is stored as an empty string instead of null, which mirrors the
        // coalesce in ToDto.
        db.StdRglId = Trimmed(domain.StdRglId) ?? string.Empty;
        // The remaining text columns go through Trimmed, so " F1 " is stored as "F1" and "  " is
        // stored as null.
        db.ReportName = Trimmed(domain.ReportName);
        db.RglMo = Trimmed(domain.RglMo);
        db.RglDi = Trimmed(domain.RglDi);
        db.RglMi = Trimmed(domain.RglMi);
        db.RglDo = Trimmed(domain.RglDo);
        db.RglFr = Trimmed(domain.RglFr);
        db.RglSa = Trimmed(domain.RglSa);
        db.RglSo = Trimmed(domain.RglSo);
        db.AbwMo = Trimmed(domain.AbwMo);
        db.AbwDi = Trimmed(domain.AbwDi);
        db.AbwMi = Trimmed(domain.AbwMi);
        db.AbwDo = Trimmed(domain.AbwDo);
        db.AbwFr = Trimmed(domain.AbwFr);
        db.AbwSa = Trimmed(domain.AbwSa);
        db.AbwSo = Trimmed(domain.AbwSo);
        // RglArt is copied directly and is not passed through Trimmed.
        db.RglArt = domain.RglArt;
        db.RglRotier1 = Trimmed(domain.RglRotier1);
        db.RglRotier2 = Trimmed(domain.RglRotier2);
        db.RglRotier3 = Trimmed(domain.RglRotier3);
        db.RglRotier4 = Trimmed(domain.RglRotier4);
        // RglRotierDatum is copied unchanged, and no check ties it to the four rotation fields
        // above.
        db.RglRotierDatum = domain.RglRotierDatum;
        db.RglAusw1 = Trimmed(domain.RglAusw1);
        db.RglAusw2 = Trimmed(domain.RglAusw2);
        db.RglAusw3 = Trimmed(domain.RglAusw3);
        db.RglAusw4 = Trimmed(domain.RglAusw4);
        db.RglAusw5 = Trimmed(domain.RglAusw5);
        db.RglAusw6 = Trimmed(domain.RglAusw6);
        // Ueber1Zeit is the only Ueber field that is trimmed. The four hour and percent tier pairs
        // below are copied as they are, with no check on their order or range.
        db.Ueber1Zeit = Trimmed(domain.Ueber1Zeit);
        db.Ueber1BisStd = domain.Ueber1BisStd;
        db.Ueber1BisProzent = domain.Ueber1BisProzent;
        db.Ueber2BisStd = domain.Ueber2BisStd;
        db.Ueber2BisProzent = domain.Ueber2BisProzent;
        db.Ueber3BisStd = domain.Ueber3BisStd;
        db.Ueber3BisProzent = domain.Ueber3BisProzent;
        db.Ueber4BisStd = domain.Ueber4BisStd;
        db.Ueber4BisProzent = domain.Ueber4BisProzent;
        // Sollstunden, Maxkonto and Solltgstunden1 to 3 are copied unchanged, so any range
        // validation has to happen before this call.
        db.Sollstunden = domain.Sollstunden;
        db.Maxkonto = domain.Maxkonto;
        db.Solltgstunden1 = domain.Solltgstunden1;
        db.Solltgstunden2 = domain.Solltgstunden2;
        db.Solltgstunden3 = domain.Solltgstunden3;
    }
}
