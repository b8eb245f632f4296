/*
 * Converts personnel working-time rule rows between the database entity, a DTO and a domain model.
 * Reading runs ToDto and then FromDtoToDomain. Writing goes back through ApplyFields, which copies
 * domain values onto an entity the caller already holds instead of building a new one. Text is
 * trimmed in both directions, so a stored value of " F1 " reaches the domain as "F1" and is
 * written back as "F1". Audit timestamps and users travel only into the DTO and are never written
 * back here.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Mappings.Entities.Personnel;

internal static class PersonnelShiftModelMapper
{
    /// <summary>
    /// Turns null, empty or whitespace-only text into null and trims anything else, so "  " becomes
    /// null and " N " becomes "N". Only the write path uses it.
    /// </summary>
    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Text columns are trimmed with ?.Trim(), which keeps null as null but turns a whitespace-only
    /// value into an empty string rather than null, unlike Trimmed. PersId is trimmed without a
    /// null check. StdRglId is never null in the DTO, because a null column becomes an empty
    /// string. Dates, numbers and RglArt are copied unchanged.
    /// </summary>
    public static PersonnelShiftModelDto ToDto(PersonnelRuleWorkingTimeDB db) => new()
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

    /// <summary>
    /// Copies every rule field straight across with no further trimming, since ToDto has already
    /// trimmed them. The audit fields are dropped because the domain model does not carry them.
    /// </summary>
    public static PersonnelShiftModelDomain FromDtoToDomain(PersonnelShiftModelDto dto) => new()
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
    /// Overwrites the rule fields of the given entity and leaves PersId, VonDatum and the audit
    /// fields untouched, so this method cannot move a row to another person or start date. Blank
    /// text becomes null, so a text field cleared in the domain also clears its column.
    /// </summary>
    public static void ApplyFields(PersonnelShiftModelDomain domain, PersonnelRuleWorkingTimeDB db)
    {
        db.BisDatum = domain.BisDatum;
        // StdRglId is the one text column stored as an empty string instead of null: a blank or
        // null value ends up as "" after the fallback, matching how ToDto reads it.
        db.StdRglId = Trimmed(domain.StdRglId) ?? string.Empty;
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
        db.RglArt = domain.RglArt;
        db.RglRotier1 = Trimmed(domain.RglRotier1);
        db.RglRotier2 = Trimmed(domain.RglRotier2);
        db.RglRotier3 = Trimmed(domain.RglRotier3);
        db.RglRotier4 = Trimmed(domain.RglRotier4);
        db.RglRotierDatum = domain.RglRotierDatum;
        db.RglAusw1 = Trimmed(domain.RglAusw1);
        db.RglAusw2 = Trimmed(domain.RglAusw2);
        db.RglAusw3 = Trimmed(domain.RglAusw3);
        db.RglAusw4 = Trimmed(domain.RglAusw4);
        db.RglAusw5 = Trimmed(domain.RglAusw5);
        db.RglAusw6 = Trimmed(domain.RglAusw6);
        db.Ueber1Zeit = Trimmed(domain.Ueber1Zeit);
        db.Ueber1BisStd = domain.Ueber1BisStd;
        db.Ueber1BisProzent = domain.Ueber1BisProzent;
        db.Ueber2BisStd = domain.Ueber2BisStd;
        db.Ueber2BisProzent = domain.Ueber2BisProzent;
        db.Ueber3BisStd = domain.Ueber3BisStd;
        db.Ueber3BisProzent = domain.Ueber3BisProzent;
        db.Ueber4BisStd = domain.Ueber4BisStd;
        db.Ueber4BisProzent = domain.Ueber4BisProzent;
        db.Sollstunden = domain.Sollstunden;
        db.Maxkonto = domain.Maxkonto;
        db.Solltgstunden1 = domain.Solltgstunden1;
        db.Solltgstunden2 = domain.Solltgstunden2;
        db.Solltgstunden3 = domain.Solltgstunden3;
    }
}
