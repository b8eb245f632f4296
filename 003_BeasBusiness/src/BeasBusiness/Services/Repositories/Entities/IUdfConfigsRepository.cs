using BeasBusiness.Models.UdfConfig;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// UDF configurations: SAP B1 metadata (CUFD/CUFT/UFD1) merged with the library-private
/// QC_CUFD/QC_CUFE extension tables. Entity keys ("TABLE" or "TABLE.UDF") address the
/// effective configuration; absent extension rows mean "unchanged from SAP".
/// </summary>
public interface IUdfConfigsRepository
{
    /// <summary>
    /// Effective configurations: SAP metadata with any QC extension rows applied on top.
    /// </summary>
    IQueryable<UdfConfigDto> Get();
    /// <summary>
    /// The code is the entity key, either "TABLE" or "TABLE.UDF".
    /// </summary>
    Task<UdfConfigDto?> GetByKeyAsync(string code);
    /// <summary>
    /// All effective configurations belonging to one entity name.
    /// </summary>
    Task<List<UdfConfigDto>> GetByEntityAsync(string entityName, CancellationToken ct = default);

    /// <param name="dto">The complete effective client configuration. Fields identical to the
    /// exported SAP metadata (or required-without-query) are not persisted; differing fields are
    /// written to QC_CUFD / QC_CUFE — mirroring the legacy "Event_UserFieldDefRepair" logic.</param>
    Task<UdfConfigDto> CreateAsync(UdfConfigDto dto);

    /// <summary>
    /// Same persistence rule as create: only fields differing from the SAP metadata are stored.
    /// </summary>
    Task<UdfConfigDto> UpdateAsync(string code, UdfConfigDto dto);

    /// <summary>Removes the QC configuration of a single UDF (QC_CUFD/QC_CUFE + Choices);
    /// the UDF itself and its values are not affected.</summary>
    Task DeleteAsync(string code);

    /// <summary>
    /// Batch save of all UDF configurations of one entity — matches the <see cref="UdfConfigDto.Code"/>
    /// against existing rows and inserts/updates accordingly, then returns the re-read effective
    /// configurations. Same persistence semantics as <see cref="CreateAsync"/>/<see cref="UpdateAsync"/>.
    /// </summary>
    Task<IEnumerable<UdfConfigDto>> BatchSaveAsync(string entityName, IEnumerable<UdfConfigDto> configs);
}
