/*
 * Builds the OData metadata model for the system and configuration tables. GetSystemEdmModel
 * creates a convention builder, registers each DTO under its entity-set route name, and then
 * declares each type's primary key. Declaring keys explicitly replaces convention key discovery,
 * which would not find properties such as Code or EntityName. Key declarations must come before
 * GetEdmModel is called.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Models.Mcp;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UdfConfig;
using BeasBusiness.Models.UserGridState;
using BeasBusiness.Models.Webhook;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;

namespace BeasBusiness.Data;

/// <summary>
/// OData metadata definition for BeasERP system/config tables.
/// This component defines entity container routes and key bindings for OData operations.
/// </summary>
public static partial class ODataEdmModel {
    /// <summary>
    /// Builds the Edm model that defines the system entities and keys for EF context query.
    /// </summary>
    public static IEdmModel GetSystemEdmModel() {
        // A new builder is created on every call, so each call returns a separate model instance.
        var modelBuilder = new ODataConventionModelBuilder();
        RegisterSystemEntitySets(modelBuilder);
        ConfigureSystemKeys(modelBuilder);
        return modelBuilder.GetEdmModel();
    }

    /// <summary>
    /// Registers all configuration entity sets as OData routes.
    /// </summary>
    private static void RegisterSystemEntitySets(ODataConventionModelBuilder modelBuilder) {
        // The string argument is the URL route segment, so renaming it changes the public endpoint
        // path.
        modelBuilder.EntitySet<UdfConfigDto>("UdfConfigs");
        modelBuilder.EntitySet<CustomFieldDto>("CustomFields");
        modelBuilder.EntitySet<UserGridStateDto>("UserGridStates");
        modelBuilder.EntitySet<AuditLogDto>("AuditLogs");
        modelBuilder.EntitySet<McpCallLogDto>("McpCallLogs");
        modelBuilder.EntitySet<AuditConfigDto>("AuditConfigs");
        modelBuilder.EntitySet<PermissionDto>("Permissions");
        modelBuilder.EntitySet<GroupPermissionDto>("GroupPermissions");
        modelBuilder.EntitySet<UserPermissionDto>("UserPermissions");
        // The SapUser types are fully qualified because their namespace is not imported above.
        modelBuilder.EntitySet<Models.SapUser.SapUserListDto>("SapUsers");
        // The set name "Users" differs from the type name, and clients address this set only by
        // "Users".
        modelBuilder.EntitySet<Models.SapUser.SapUserLookupDto>("Users");
        modelBuilder.EntitySet<Models.SapUser.SapUserGroupDto>("SapUserGroups");
        modelBuilder.EntitySet<WebhookSubscriptionDto>("WebhookSubscriptions");
        modelBuilder.EntitySet<WebhookEventDto>("WebhookEvents");
    }

    /// <summary>
    /// Configures primary keys for all configuration entities.
    /// </summary>
    private static void ConfigureSystemKeys(ODataConventionModelBuilder modelBuilder) {
        // This type uses Code as its key instead of an Id property, so the key must be declared
        // explicitly.
        modelBuilder.EntityType<UdfConfigDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<CustomFieldDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<UserGridStateDto>().HasKey(e => e.Code);
        modelBuilder.EntityType<AuditLogDto>().HasKey(e => e.Id);
        modelBuilder.EntityType<McpCallLogDto>().HasKey(e => e.Id);
        modelBuilder.EntityType<AuditConfigDto>().HasKey(e => e.EntityName);
        modelBuilder.EntityType<PermissionDto>().HasKey(e => e.Code);
        // This is a composite key, so a single row is addressed by both parts, for example
        // GroupPermissions(GroupId=5,PermissionCode='X').
        modelBuilder.EntityType<GroupPermissionDto>().HasKey(e => new { e.GroupId, e.PermissionCode });
        modelBuilder.EntityType<UserPermissionDto>().HasKey(e => new { e.UserId, e.PermissionCode });
        modelBuilder.EntityType<Models.SapUser.SapUserListDto>().HasKey(e => e.UserId);
        // This set is keyed by UserCode, while SapUsers is keyed by UserId, so the same user is
        // addressed by different keys in the two sets.
        modelBuilder.EntityType<Models.SapUser.SapUserLookupDto>().HasKey(e => e.UserCode);
        modelBuilder.EntityType<Models.SapUser.SapUserGroupDto>().HasKey(e => e.GroupId);
        modelBuilder.EntityType<WebhookSubscriptionDto>().HasKey(e => e.Id);
        modelBuilder.EntityType<WebhookEventDto>().HasKey(e => e.Id);
    }
}
