using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository interface for the typed DALROREL subtables of ItemRoutings:
///   MKY_ITEM_ROUTING_DALROREL       — parent template (TYPE, COUNTER, LABOR, INTERV)
///   MKY_ITEM_ROUTING_DALROREL_DET   — Detail: matching DALROREL_Counter rows
///   MKY_ITEM_ROUTING_DALROREL_FB    — Reference (Release N-N table)
///   MKY_ITEM_ROUTING_DALROREL_PARAL — configured parallel processes (shared by all Resource types)
///   MKY_ITEM_ROUTING_DALROREL_ALT   — configured alternative setups (shared by all Resource types)
///
/// DALROREL in LX covers all resource types, therefore there is
/// ONE PARAL/ALT table, not one per type.
/// The composite key of every row is (ItemCode, LinePos, DalrorelCounterPos) — equivalent to what
/// the legacy code expressed via the standalone auto-counter Get_ColCounter.
/// </summary>
public interface IItemRoutingDALRORELRepository
{
    // ==================== View tools ====================

    IQueryable<ItemRoutingToolDto> GetTools();

    /// <summary>
    /// Utilities share the DALROREL parent and PARAL/ALT tables with tools, so a utility row sits in
    /// the same (ItemCode, LinePos, DalrorelCounterPos) key space as a tool row.
    /// </summary>
    IQueryable<ItemRoutingUtilityDto> GetUtilities();

    /// <summary>
    /// Configured parallel processes. LEFT JOIN onto DalrorelCounterTemplate and physical Resource
    /// for human-readable names of the original/parallel objects.
    /// </summary>
    IQueryable<ItemRoutingParallelDto> GetParallelResources();

    /// <summary>
    /// Configured alternative setups. LEFT JOIN onto DalrorelCounterTemplate, DalrorelGrouping and
    /// physical Resource for human-readable names.
    /// </summary>
    IQueryable<ItemRoutingAlternativeDto> GetAlternativeResources();

    // ==================== Single rows ====================

    Task<ItemRoutingToolDto?> GetToolAsync(string itemCode, int positionId, int toolPositionId);

    /// <summary>
    /// Looks up by the full composite key; the result is null when no row matches rather than an
    /// exception.
    /// </summary>
    Task<ItemRoutingUtilityDto?> GetUtilityAsync(string itemCode, int positionId, int toolPositionId);

    /// <summary>
    /// The toolPositionId argument carries DalrorelCounterPos, so parallel entries are addressed the
    /// same way as tools.
    /// </summary>
    Task<ItemRoutingParallelDto?> GetParallelAsync(string itemCode, int positionId, int toolPositionId);

    /// <summary>
    /// Same three-part key as the other single-row lookups; a null result means that no alternative
    /// setup exists at that position.
    /// </summary>
    Task<ItemRoutingAlternativeDto?> GetAlternativeAsync(string itemCode, int positionId, int toolPositionId);

    // ==================== Tool CRUD (creates a DALROREL group) ====================

    Task<ItemRoutingToolDto> CreateToolAsync(ItemRoutingToolDto dto, string currentUser);

    // ==================== Utility CRUD (creates a DALROREL group) ====================

    Task<ItemRoutingUtilityDto> CreateUtilityAsync(ItemRoutingUtilityDto dto, string currentUser);

    // ==================== Parallel processes CRUD ====================

    /// <summary>Adds a configured parallel process entry.</summary>
    Task<ItemRoutingParallelDto> CreateParallelAsync(ItemRoutingParallelDto dto, string currentUser);

    // ==================== Alternative setups CRUD ====================

    /// <summary>Adds a configured alternative setup entry.</summary>
    Task<ItemRoutingAlternativeDto> CreateAlternativeAsync(ItemRoutingAlternativeDto dto, string currentUser);

    // ==================== Tool UPDATE ====================

    Task<ItemRoutingToolDto> UpdateToolAsync(
        string itemCode, int positionId, int toolPositionId,
        ItemRoutingToolDto dto, string currentUser);

    // ==================== Utility UPDATE ====================
    Task<ItemRoutingUtilityDto> UpdateUtilityAsync(
        string itemCode, int positionId, int toolPositionId,
        ItemRoutingUtilityDto dto, string currentUser);

    // ==================== Parallel UPDATE ====================
    Task<ItemRoutingParallelDto> UpdateParallelAsync(
        string itemCode, int positionId, int toolPositionId,
        ItemRoutingParallelDto dto, string currentUser);

    // ==================== Alternative UPDATE ====================
    Task<ItemRoutingAlternativeDto> UpdateAlternativeAsync(
        string itemCode, int positionId, int toolPositionId,
        ItemRoutingAlternativeDto dto, string currentUser);

    // ==================== DELETE ====================

    Task DeleteAsync(string itemCode, int positionId, int toolPositionId, string currentUser);
}
