/*
 * Builds the OData EDM model that the service exposes for its DTO types, using an
 * ODataConventionModelBuilder. GetRenrizaEdmModel runs the steps in a fixed order: it registers
 * entity sets and keys, then restricts query options on selected types, then adds bound
 * operations, and finally produces the model. Property restrictions go through the NotSelectable
 * helper, which also applies the MaxTop limit. The operations are a unit-of-measure quantity
 * conversion action and a GL account function.
 */
using BeasBusiness.Models.Account;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.PurchaseRequest;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.BusinessPartner;

namespace BeasBusiness.Data;

public static partial class ODataEdmModel
{
    /// <summary>
    /// Upper bound for $top on the entity types configured through NotSelectable.
    /// </summary>
    public const int MaxTop = 5000;

    /// <summary>
    /// Each step mutates the same builder, and GetEdmModel is called only after all configuration
    /// is done.
    /// </summary>
    public static IEdmModel GetRenrizaEdmModel()
    {
        var modelBuilder = new ODataConventionModelBuilder();
        RegisterRenrizaEntitySets(modelBuilder);
        ConfigureRenrizaKeys(modelBuilder);
        // Must run after RegisterRenrizaEntitySets, since the per-type Select and Page settings attach
        // to entity types the builder already knows.
        ConfigureUnprojectableProperties(modelBuilder);
        // Actions and functions go last, after the types they are bound to are set up.
        ConfigureRenrizaActions(modelBuilder);
        return modelBuilder.GetEdmModel();
    }

    private static void ConfigureUnprojectableProperties(ODataConventionModelBuilder modelBuilder)
    {
        NotSelectable<WorkOrderDto>(modelBuilder.EntityType<WorkOrderDto>(), nameof(WorkOrderDto.DocumentEntries));
        NotSelectable<WorkOrderPositionDto>(modelBuilder.EntityType<WorkOrderPositionDto>(), nameof(WorkOrderPositionDto.DocumentEntries));
        NotSelectable<ResourceDto>(modelBuilder.EntityType<ResourceDto>(), nameof(ResourceDto.DocumentEntries), nameof(ResourceDto.Consumables));
        NotSelectable<ToolDto>(modelBuilder.EntityType<ToolDto>(), nameof(ToolDto.DocumentEntries), nameof(ToolDto.Components), nameof(ToolDto.CostChanges));
        NotSelectable<TimeReceiptDto>(modelBuilder.EntityType<TimeReceiptDto>(), nameof(TimeReceiptDto.TimeReceiptScrap));
        NotSelectable<ItemMaterialDto>(modelBuilder.EntityType<ItemMaterialDto>(), nameof(ItemMaterialDto.Variants));
        NotSelectable<ItemRoutingDto>(modelBuilder.EntityType<ItemRoutingDto>(), nameof(ItemRoutingDto.Variants));
        NotSelectable<CalculationSchemaDto>(modelBuilder.EntityType<CalculationSchemaDto>(), nameof(CalculationSchemaDto.UserFormulas));
        NotSelectable<PrecalculationDto>(modelBuilder.EntityType<PrecalculationDto>(), nameof(PrecalculationDto.SchemaFlags), nameof(PrecalculationDto.UserFormulaTitles));
        NotSelectable<PrecalculationStructureDto>(modelBuilder.EntityType<PrecalculationStructureDto>(), nameof(PrecalculationStructureDto.UserFormulas));
    }

    /// <summary>
    /// entity.Select() first enables $select for every property, and the later Select(Disabled,
    /// ...) turns it off for the named ones, so the call order matters. With no names given, only
    /// the general $select and the paging limit are applied. Page(MaxTop, null) caps $top at 5000
    /// and sets no server page size.
    /// </summary>
    private static void NotSelectable<TEntity>(EntityTypeConfiguration<TEntity> entity, params string[] properties)
        where TEntity : class
    {
        entity.Select().Select(SelectExpandType.Disabled, properties).Page(MaxTop, null);
    }

    private static void ConfigureRenrizaActions(ODataConventionModelBuilder modelBuilder)
    {
        // QtyConversion is bound to the UnitOfMeasure collection. Its parameter names come from
        // QtyConversionRequest via nameof, so they stay aligned with that type's property names.
        var action = modelBuilder.EntityType<UnitOfMeasureDto>()
            .Collection.Action("QtyConversion")
            .Returns<QtyConversionResult>();
        action.Parameter<string>(nameof(QtyConversionRequest.FromUom));
        action.Parameter<string>(nameof(QtyConversionRequest.ToUom));
        action.Parameter<decimal?>(nameof(QtyConversionRequest.Length));
        action.Parameter<decimal?>(nameof(QtyConversionRequest.Width));
        action.Parameter<decimal?>(nameof(QtyConversionRequest.Height));
        action.Parameter<decimal?>(nameof(QtyConversionRequest.Density));
        action.Parameter<int?>(nameof(QtyConversionRequest.UgpEntry));
        // Quantity is the only non-nullable value-type parameter. The dimensions, density and
        // UgpEntry are nullable.
        action.Parameter<decimal>(nameof(QtyConversionRequest.Quantity));

        // Wip is a read-only function on the GL account collection, and its results are tied to
        // the entity set named GlAccounts.
        modelBuilder.EntityType<GlAccountDto>()
            .Collection.Function("Wip")
            .ReturnsCollectionFromEntitySet<GlAccountDto>("GlAccounts");
    }
}
