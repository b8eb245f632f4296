using BeasBusiness.Models.Personnel;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Personnel;

/// <summary>
/// The registered mapping recipe behind every Personnel Account Plan endpoint: read
/// projections, the compiled write-default, and the domain bridge for the update-existing
/// branch.
/// </summary>
internal static class PersonnelAccountPlanMapper
{
    /// <summary>Table default for <c>PerkInfo.Nummer</c> when a create-new supplies none.</summary>
    private const short DefaultNummer = 2;

    /// <summary>
    /// Only PersId is trimmed; Info is passed through as stored, blanks included.
    /// </summary>
    public static readonly Expression<Func<PersonnelAccountPlanDB, PersonnelAccountPlanDto>> FromDbToDto =
        db => new PersonnelAccountPlanDto
        {
            PersId = db.PersId.Trim(),
            VonDat = db.VonDat,
            BisDat = db.BisDat,
            Nummer = db.Nummer,
            Info = db.Info,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>
    /// Compiled once for in-memory mapping of already loaded rows.
    /// </summary>
    public static readonly Func<PersonnelAccountPlanDB, PersonnelAccountPlanDto> CompiledFromDbToDto =
        FromDbToDto.Compile();

    /// <summary>Bridges the wire input to the domain the validators and the gate consume.</summary>
    public static PersonnelAccountPlanDomain FromDtoToDomain(PersonnelAccountPlanDto dto) =>
        new()
        {
            PersId = dto.PersId,
            VonDat = dto.VonDat,
            BisDat = dto.BisDat,
            Nummer = dto.Nummer ?? DefaultNummer,
            Info = NullIfBlank(dto.Info)
        };

    /// <summary>
    /// Used both when building the domain and when comparing in ApplyFields, so a stored blank Info
    /// equals an incoming null.
    /// </summary>
    private static string? NullIfBlank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>The compiled write-default: builds the <c>PerkInfo</c> row for a create.</summary>
    public static PersonnelAccountPlanDB FromDomainToDb(PersonnelAccountPlanDomain domain) =>
        new()
        {
            PersId = domain.PersId,
            VonDat = domain.VonDat,
            BisDat = domain.BisDat,
            Nummer = domain.Nummer,
            Info = domain.Info
        };

    /// <summary>
    /// Copies the writable columns from the domain row onto an existing row. Returns whether
    /// anything actually changed, so an identical re-post emits no write.
    /// </summary>
    public static bool ApplyFields(PersonnelAccountPlanDB target, PersonnelAccountPlanDB source)
    {
        // PersId and VonDat are not compared or copied; only BisDat, Nummer and Info can change on
        // an existing row.
        bool changed = target.BisDat != source.BisDat
            || target.Nummer != source.Nummer
            || NullIfBlank(target.Info) != source.Info;
        // When nothing differs the target is left untouched, so the tracked entity stays
        // unmodified and no update is sent.
        if (!changed)
        {
            return false;
        }

        // Source Info is already normalized by FromDtoToDomain, so a stored blank Info is replaced
        // by null here.
        target.BisDat = source.BisDat;
        target.Nummer = source.Nummer;
        target.Info = source.Info;
        return true;
    }
}
