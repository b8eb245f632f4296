/*
 * Marks methods whose endpoints skip AuthMiddleware's authentication and tenant checks.
 */
namespace ValdaVex.Middlewares;

[AttributeUsage(AttributeTargets.Method)]
public class NoAuthNeededAttribute : Attribute;
