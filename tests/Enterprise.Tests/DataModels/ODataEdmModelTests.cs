/*
 * Checks the RENRIZA OData EDM model: its entity sets and their keys, the bound QtyConversion
 * action and the Wip function. It also checks that the system model builds with at least one
 * entity set.
 */
using BeasBusiness.Data;
using Microsoft.OData.Edm;

namespace Enterprise.Tests.DataModels;

public class ODataEdmModelTests
{
    private static readonly IEdmModel Renriza = ODataEdmModel.GetRenrizaEdmModel();

    [Fact]
    public void Renriza_model_holds_the_entity_sets_with_their_keys()
    {
        var sets = Renriza.EntityContainer.EntitySets().ToDictionary(s => s.Name);
        foreach (var name in new[] { "InternalMaintenances", "ExternalMaintenances", "MaintenanceHistories", "Languages", "UnitsOfMeasure", "GlAccounts" })
            Assert.True(sets.ContainsKey(name), name);

        // The key names are sorted before comparing, so this fixes which properties form the key
        // but not their order.
        Assert.Equal(new[] { "HistoryCounter", "MaintenanceNumber" },
            sets["MaintenanceHistories"].EntityType.Key().Select(k => k.Name).Order());
        Assert.Equal(new[] { "SprId" }, sets["Languages"].EntityType.Key().Select(k => k.Name));
    }

    [Fact]
    public void Renriza_model_binds_QtyConversion_and_Wip_to_their_collections()
    {
        var action = Assert.Single(Renriza.SchemaElements.OfType<IEdmAction>(), a => a.Name == "QtyConversion");
        Assert.True(action.IsBound);
        // A bound action's first parameter is its binding parameter; it must be a collection of
        // UnitOfMeasureDto, so QtyConversion is invoked on a collection of that type rather than
        // on a single entity.
        var binding = action.Parameters.First().Type;
        Assert.True(binding.IsCollection());
        Assert.Equal("UnitOfMeasureDto", binding.AsCollection().ElementType().Definition is IEdmEntityType t ? t.Name : null);
        // The remaining parameters must come in exactly this order, and of them only Quantity is
        // checked to be non-nullable.
        Assert.Equal(new[] { "FromUom", "ToUom", "Length", "Width", "Height", "Density", "UgpEntry", "Quantity" },
            action.Parameters.Skip(1).Select(p => p.Name));
        Assert.False(action.Parameters.Single(p => p.Name == "Quantity").Type.IsNullable);

        var wip = Assert.Single(Renriza.SchemaElements.OfType<IEdmFunction>(), f => f.Name == "Wip");
        Assert.True(wip.ReturnType.IsCollection());
    }

    [Fact]
    public void System_model_builds()
    {
        Assert.NotEmpty(ODataEdmModel.GetSystemEdmModel().EntityContainer.EntitySets());
    }
}
