namespace BeasBusiness.Others.Audit;

// One selectable audited entity, shown in the audit UI under its category.
public sealed record AuditableEntityInfo(string Name, string Category);
