namespace BeasBusiness.Others.WorkOrders.Explosion;

/// <summary>
/// The explosion refused a shape it has not been shown to reproduce.
///
/// <para>
/// This is a supported outcome, not an error in the caller's sense: refusing a
/// structure is how this engine stays trustworthy.
/// </para>
///
/// <para>
/// The reason is meant to be safe to show a person.
/// </para>
/// </summary>
internal sealed class ExplosionUnsupportedException : NotSupportedException
{
    /// <summary>
    /// The reason becomes the exception message unchanged, so it should read as a plain sentence
    /// suitable for display.
    /// </summary>
    public ExplosionUnsupportedException(string reason) : base(reason) { }
}
