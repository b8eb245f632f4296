namespace ValdaVex.Infrastructure.Authorization;

/// <summary>
/// Action accessible sans authentification.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
internal class NoAuthNeededAttribute : Attribute
{
}
