/*
 * Converts personnel records between three shapes (database row, transfer object and business
 * model) through three one-way mappings, each copying properties by name and normalising a few
 * string fields. The database-to-transfer mapping is kept as an expression tree, so it can be
 * handed to code that inspects expressions, such as a LINQ Select on a queryable source. It is
 * also compiled once, during static initialisation, into a delegate for in-memory use. That
 * delegate holds the same conversion, so both forms give the same result for the same row. The
 * other two mappings are plain methods that build a fresh object on each call.
 */
using BeasBusiness.Models.Personnel;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Personnel;

/// <summary>
/// Mapper for converting between PersonnelDB (database model), PersonnelDto (transfer object), and PersonnelDomain (business logic model).
/// </summary>
internal static class PersonnelMapper
{
    #region DB to DTO Mapping

    /// <summary>
    /// Expression for mapping PersonnelDB to PersonnelDto.
    /// </summary>
    public static readonly Expression<Func<PersonnelDB, PersonnelDto>> FromDbToDto =
        db => new PersonnelDto
        {
            PersId = db.PersId.Trim(), // Trim alphanumeric fields
            Name1 = db.Name1,
            Name2 = db.Name2,
            Name3 = db.Name3,
            DisplayName = db.DisplayName,
            KststId = db.KststId, // STRING
            PersgrpId = db.PersgrpId, // STRING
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
            
            SprId = db.SprId,
            
            InternalK = db.InternalK,
            Vacation = db.Vacation,
            Shift1Id = db.Shift1Id ?? string.Empty, // Convert NULL to string.Empty
            StdRglId = db.StdRglId ?? string.Empty, // Convert NULL to string.Empty
            Maart = db.Maart,
            Standort = db.Standort,
            AngestelltenStatus = db.AngestelltenStatus,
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
            WebPwd = db.WebPwd,
            WebPwdDateTo = db.WebPwdDateTo,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>
    /// Compiled version of the mapping expression for PersonnelDBToPersonnelDto.
    /// </summary>
    public static readonly Func<PersonnelDB, PersonnelDto> CompiledFromDbToDto = FromDbToDto.Compile();

    #endregion

    #region DTO to Domain Mapping

    /// <summary>
    /// Projects a PersonnelDto to a PersonnelDomain.
    /// </summary>
    /// <param name="dto">The data transfer object.</param>
    /// <returns>The mapped PersonnelDomain model.</returns>
    public static PersonnelDomain FromDtoToDomain(PersonnelDto dto)
    {
        // Builds a new domain object from the transfer object, copying most fields unchanged.
        // PersId is replaced by an empty string when null and then trimmed, so "  P01 " becomes
        // "P01" and null becomes "". Name1, Name2, Shift1Id and StdRglId also turn null into "",
        // so callers reading these on the result never see null. EmpId, FlagError, BplId, BplName
        // and the four created/modified audit fields are not assigned here. Whatever the domain
        // type gives them on construction is what they hold. A null dto argument throws
        // NullReferenceException on the first property access.
        return new PersonnelDomain
        {
            PersId = (dto.PersId ?? string.Empty).Trim(), // Trim alphanumeric fields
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
    }

    #endregion

    #region Domain to DB Mapping

    /// <summary>
    /// Projects a PersonnelDomain to a PersonnelDB model for database persistence.
    /// </summary>
    /// <param name="domain">The domain model.</param>
    /// <returns>The mapped PersonnelDB entity.</returns>
    public static PersonnelDB FromDomainToDb(PersonnelDomain domain)
    {
        // Builds a new database entity from the domain object, assigning the same set of
        // properties that FromDtoToDomain fills. PersId is copied without trimming, so it is only
        // trimmed if the domain object came through FromDtoToDomain or was trimmed elsewhere.
        // KststId alone is turned from null into "" here. Shift1Id and StdRglId pass through as
        // they are, so a null survives unless the object came through FromDtoToDomain. The audit,
        // EmpId, FlagError and Bpl fields are left unassigned, so a round trip through all three
        // mappings does not carry them back. A null domain argument throws NullReferenceException.
        return new PersonnelDB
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
    }

    #endregion
}
