/*
 * Exposes untracked queries over ItemOperationTUPADB rows, split by their ResourceType code and
 * each projected to its own DTO by ItemOperationDALRORELMapper. Rows of type "W" are divided into
 * tools and utilities by the type of their linked tool master. Rows of type "A" and "R" map
 * straight to parallel and alternative resource DTOs.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemOperationDALROREL
{
    public class ItemOperationDALRORELService: IItemOperationDALRORELRepository
    {
        private readonly BeasDbContext beasContext;

        public ItemOperationDALRORELService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>Tool master type (BEAS_WKZ.WKZTYP_ID) of a utility, see ToolDomain.TypeUtility.</summary>
        private const string ToolTypeUtility = "H";
        /// <summary>
        /// ResourceType codes of operation rows. These differ from ToolTypeUtility, which is
        /// compared with the linked tool master's ToolTypeId, not with ResourceType.
        /// </summary>
        private const string TypeToolOrUtility = "W";
        private const string TypeParallel = "A";
        private const string TypeAlternative = "R";

        // ============================================================
        //  LISTS: tools are "W" rows whose tool master is not a utility ("H"), utilities the "H" ones
        // ============================================================
        private IQueryable<global::BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL.ItemOperationTUPADB> Rows(string resourceType) =>
            beasContext.Set<global::BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL.ItemOperationTUPADB>().AsNoTracking().Where(t => t.ResourceType == resourceType);

        /// <summary>
        /// A "W" row with no linked tool, or whose tool master has any type other than "H", counts
        /// as a tool. GetUtilities takes exactly the rows with a linked "H" tool, so each "W" row
        /// lands in one of the two lists.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL.ItemOperationToolDto> GetTools() =>
            Rows(TypeToolOrUtility).Where(t => t.Tool == null || t.Tool.ToolTypeId != ToolTypeUtility).Select(global::BeasBusiness.Mappings.Entities.Item.ItemOperation.ItemOperationDALROREL.ItemOperationDALRORELMapper.ToToolDto);

        public IQueryable<global::BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL.ItemOperationUtilityDto> GetUtilities() =>
            Rows(TypeToolOrUtility).Where(t => t.Tool != null && t.Tool.ToolTypeId == ToolTypeUtility).Select(global::BeasBusiness.Mappings.Entities.Item.ItemOperation.ItemOperationDALROREL.ItemOperationDALRORELMapper.ToUtilityDto);

        public IQueryable<global::BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL.ItemOperationParallelDto> GetParallelResources() => Rows(TypeParallel).Select(global::BeasBusiness.Mappings.Entities.Item.ItemOperation.ItemOperationDALROREL.ItemOperationDALRORELMapper.ToParallelDto);

        public IQueryable<global::BeasBusiness.Models.Item.ItemOperation.ItemOperationDALROREL.ItemOperationAlternativeDto> GetAlternativeResources() => Rows(TypeAlternative).Select(global::BeasBusiness.Mappings.Entities.Item.ItemOperation.ItemOperationDALROREL.ItemOperationDALRORELMapper.ToAlternativeDto);
    }
}
