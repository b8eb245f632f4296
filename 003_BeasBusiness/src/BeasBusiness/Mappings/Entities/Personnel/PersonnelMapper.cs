/*
 * Converts personnel records between three shapes: database rows, transfer objects and domain
 * objects. Reads go database row to transfer object through an expression tree, which can be
 * handed to a queryable Select as a projection, or through a compiled delegate of the same tree
 * for objects already in memory. Writes go transfer object to domain object to database row, and
 * strings are normalised on the way. WebPwd is blanked on the read path but carried through both
 * write steps. The only state is the two static readonly fields, set once when the type
 * initialises.
 */
using BeasBusiness.Models.Personnel;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Personnel
{
/// <summary>
/// Both fields are assigned once during type initialisation and never reassigned, so every call
/// sees the same mapping.
/// </summary>
internal static class PersonnelMapper
{
    /// <summary>
    /// Kept as an expression rather than a method so that it can be used in a query projection as
    /// well as compiled. SprId uses an explicit null check instead of ?. because null-propagating
    /// operators are not allowed inside expression trees. With " S1 " it yields "S1", and with null
    /// it yields null. PersId is trimmed with no null check, so rows are expected to carry a value.
    /// EmpId and FlagError are copied here, but neither write-path method sets them.
    /// </summary>
    public static readonly Expression<Func<PersonnelDB, PersonnelDto>> FromDbToDto =
        db => new PersonnelDto
        {
            PersId = db.PersId.Trim(),
            Name1 = db.Name1,
            Name2 = db.Name2,
            Name3 = db.Name3,
            DisplayName = db.DisplayName,
            KststId = db.KststId,
            PersgrpId = db.PersgrpId,
            Aktiv = db.Aktiv,
            BirthDate = db.BirthDate,
            EntryDate = db.EntryDate,
            ExitDate = db.ExitDate,
            EmpId = db.EmpId,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            CardNumber = db.CardNumber,
            FlagError = db.FlagError,
            BplId = db.BplId,
            BplName = db.BplName,
            BplIds = db.BplIds,
            SprId = db.SprId != null ? db.SprId.Trim() : null,
            InternalK = db.InternalK,
            Vacation = db.Vacation,
            Shift1Id = db.Shift1Id,
            StdRglId = db.StdRglId,
            Maart = db.Maart,
            Standort = db.Standort,
            AngestelltenStatus = db.AngestelltenStatus,
            ZeitEditierung = db.ZeitEditierung,
            ReportName = db.ReportName,
            WageType = db.WageType,
            AplatzId = db.AplatzId,
            AplatzId2 = db.AplatzId2,
            AplatzId3 = db.AplatzId3,
            AplatzId4 = db.AplatzId4,
            AplatzId5 = db.AplatzId5,
            AplatzId6 = db.AplatzId6,
            AsResource = db.AsResource,
            Kostenfaktor = db.Kostenfaktor,
            KostensatzVerwenden = db.KostensatzVerwenden,
            Kostensatz = db.Kostensatz,

            MachineGrouping = db.MachineGrouping,
            WorkOrderGrouping = db.WorkOrderGrouping,
            AllPoolsLoggable = db.AllPoolsLoggable,
            ResourceSelectable = db.ResourceSelectable,
            CostCenterSelectable = db.CostCenterSelectable,
            CostElementSelectable = db.CostElementSelectable,
            QcMeasurementRelease = db.QcMeasurementRelease,
            TimeTypeSetup = db.TimeTypeSetup,
            TimeTypeProcessing = db.TimeTypeProcessing,
            TimeTypeQualityControl = db.TimeTypeQualityControl,
            TimeTypeRework = db.TimeTypeRework,
            Info = db.Info,
            MenuGroup = db.MenuGroup,
            MenuGroupWeb = db.MenuGroupWeb,
            WebUser = db.WebUser,
            // WebPwd intentionally NOT mapped to the response — Dto.WebPwd stays null
            WebPwd = null,
            WebPwdDateTo = db.WebPwdDateTo,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>
    /// Compiling is costly, so it is done once here and the delegate is reused. It maps exactly as
    /// FromDbToDto does, including the null WebPwd, so in-memory results match projected ones.
    /// </summary>
    public static readonly Func<PersonnelDB, PersonnelDto> CompiledFromDbToDto = FromDbToDto.Compile();

    /// <summary>
    /// A null PersId becomes "" and is then trimmed, so "  P7 " gives "P7". Name1, Name2, Shift1Id
    /// and StdRglId fall back to "" when null. BplName and BplIds go through NullIfBlank, so null,
    /// "" and "   " all become null and " A1 " becomes "A1". Every other field is copied as it is.
    /// SprId is not trimmed here, although the read path trims it. WebPwd is taken from the
    /// transfer object, so a password supplied by the caller reaches the domain object.
    /// </summary>
    public static PersonnelDomain FromDtoToDomain(PersonnelDto dto) => new()
    {
        PersId = (dto.PersId ?? string.Empty).Trim(),
        Name1 = dto.Name1 ?? string.Empty,
        Name2 = dto.Name2 ?? string.Empty,
        Name3 = dto.Name3,
        DisplayName = dto.DisplayName,
        SprId = dto.SprId,
        Aktiv = dto.Aktiv,
        InternalK = dto.InternalK,
        PersgrpId = dto.PersgrpId,
        KststId = dto.KststId,
        AngestelltenStatus = dto.AngestelltenStatus,
        Standort = dto.Standort,
        BirthDate = dto.BirthDate,
        ZeitEditierung = dto.ZeitEditierung,
        EntryDate = dto.EntryDate,
        ExitDate = dto.ExitDate,
        Vacation = dto.Vacation,
        Shift1Id = dto.Shift1Id ?? string.Empty,
        StdRglId = dto.StdRglId ?? string.Empty,
        Maart = dto.Maart,
        ReportName = dto.ReportName,
        WageType = dto.WageType,
        CardNumber = dto.CardNumber,
        MenuGroup = dto.MenuGroup,
        MenuGroupWeb = dto.MenuGroupWeb,
        Kostenfaktor = dto.Kostenfaktor,
        KostensatzVerwenden = dto.KostensatzVerwenden,
        Kostensatz = dto.Kostensatz,
        AsResource = dto.AsResource,
        BplId = dto.BplId,
        BplName = NullIfBlank(dto.BplName),
        BplIds = NullIfBlank(dto.BplIds),
        AplatzId = dto.AplatzId,
        AplatzId2 = dto.AplatzId2,
        AplatzId3 = dto.AplatzId3,
        AplatzId4 = dto.AplatzId4,
        AplatzId5 = dto.AplatzId5,
        AplatzId6 = dto.AplatzId6,
        MachineGrouping = dto.MachineGrouping,
        WorkOrderGrouping = dto.WorkOrderGrouping,
        AllPoolsLoggable = dto.AllPoolsLoggable,
        ResourceSelectable = dto.ResourceSelectable,
        CostCenterSelectable = dto.CostCenterSelectable,
        CostElementSelectable = dto.CostElementSelectable,
        QcMeasurementRelease = dto.QcMeasurementRelease,
        TimeTypeSetup = dto.TimeTypeSetup,
        TimeTypeProcessing = dto.TimeTypeProcessing,
        TimeTypeQualityControl = dto.TimeTypeQualityControl,
        TimeTypeRework = dto.TimeTypeRework,
        Info = dto.Info,
        WebUser = dto.WebUser,
        WebPwd = dto.WebPwd,
        WebPwdDateTo = dto.WebPwdDateTo,

        UDF1 = dto.UDF1,
        UDF2 = dto.UDF2,
        UDF3 = dto.UDF3,
        UDF4 = dto.UDF4,
    };

    /// <summary>
    /// This is mostly a one-to-one copy. The one change is that a null KststId becomes "".
    /// CreatedTimestamp, CreatedUser, ModifiedTimestamp, ModifiedUser, EmpId and FlagError are
    /// never assigned, so they keep whatever PersonnelDB initialises them to. As a result, a round
    /// trip from row to transfer object to domain object and back to row does not keep those
    /// values.
    /// </summary>
    public static PersonnelDB FromDomainToDb(PersonnelDomain domain) => new()
    {
        PersId = domain.PersId,
        Name1 = domain.Name1,
        Name2 = domain.Name2,
        Name3 = domain.Name3,
        DisplayName = domain.DisplayName,
        SprId = domain.SprId,
        Aktiv = domain.Aktiv,
        InternalK = domain.InternalK,
        PersgrpId = domain.PersgrpId,
        KststId = domain.KststId ?? string.Empty,
        AngestelltenStatus = domain.AngestelltenStatus,
        Standort = domain.Standort,
        BirthDate = domain.BirthDate,
        ZeitEditierung = domain.ZeitEditierung,
        EntryDate = domain.EntryDate,
        ExitDate = domain.ExitDate,
        Vacation = domain.Vacation,
        Shift1Id = domain.Shift1Id,
        StdRglId = domain.StdRglId,
        Maart = domain.Maart,
        ReportName = domain.ReportName,
        WageType = domain.WageType,
        CardNumber = domain.CardNumber,
        MenuGroup = domain.MenuGroup,
        MenuGroupWeb = domain.MenuGroupWeb,
        Kostenfaktor = domain.Kostenfaktor,
        KostensatzVerwenden = domain.KostensatzVerwenden,
        Kostensatz = domain.Kostensatz,
        AsResource = domain.AsResource,
        BplId = domain.BplId,
        BplName = domain.BplName,
        BplIds = domain.BplIds,
        AplatzId = domain.AplatzId,
        AplatzId2 = domain.AplatzId2,
        AplatzId3 = domain.AplatzId3,
        AplatzId4 = domain.AplatzId4,
        AplatzId5 = domain.AplatzId5,
        AplatzId6 = domain.AplatzId6,
        MachineGrouping = domain.MachineGrouping,
        WorkOrderGrouping = domain.WorkOrderGrouping,
        AllPoolsLoggable = domain.AllPoolsLoggable,
        ResourceSelectable = domain.ResourceSelectable,
        CostCenterSelectable = domain.CostCenterSelectable,
        CostElementSelectable = domain.CostElementSelectable,
        QcMeasurementRelease = domain.QcMeasurementRelease,
        TimeTypeSetup = domain.TimeTypeSetup,
        TimeTypeProcessing = domain.TimeTypeProcessing,
        TimeTypeQualityControl = domain.TimeTypeQualityControl,
        TimeTypeRework = domain.TimeTypeRework,
        Info = domain.Info,
        WebUser = domain.WebUser,
        WebPwd = domain.WebPwd,
        WebPwdDateTo = domain.WebPwdDateTo,

        UDF1 = domain.UDF1,
        UDF2 = domain.UDF2,
        UDF3 = domain.UDF3,
        UDF4 = domain.UDF4,

    };

    // BplName / BplIds are intentionally sent as NULL (not "").
    private static string? NullIfBlank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
}
